using System;
using System.Linq;
using BraviDor.Data;
using BraviDor.Data.Types;

namespace ShareExample
{
    /// <summary>
    /// Usage: ShareExample.exe SHARE_FOLDER ENVIRONMENT_ID
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !Guid.TryParse(args[1], out var environmentId))
            {
                Console.Error.WriteLine("Usage: ShareExample.exe SHARE_FOLDER ENVIRONMENT_ID");
                return 2;
            }

            var manager = new DataManager(args[0], environmentId);
            var environment = manager.Environment;
            if (environment == null)
            {
                Console.Error.WriteLine($"No environment {environmentId} in {args[0]}.");
                return 1;
            }

            Console.WriteLine($"Environment: {environment.Name} ({environment.Id})");
            Console.WriteLine("Packages: " + string.Join(", ", environment.Packages.Select(p => p.Name)));
            Console.WriteLine("Collections: " + string.Join(", ", environment.Collections.Select(c => c.Name)));
            Console.WriteLine("Layers: " + string.Join(", ", environment.Layers.Select(l => $"{l.Name} [{string.Join(", ", l.Packages.Select(p => p.Package?.Name))}]")));
            Console.WriteLine("Computers: " + string.Join(", ", environment.Computers.Select(c => c.Name)));

            try
            {
                manager.AddCollection(new Collection { Id = Guid.NewGuid(), Name = "New collection" });
                Console.WriteLine("AddCollection: done");
            }
            catch (InvalidOperationException refusal)
            {
                Console.WriteLine("AddCollection refused: " + refusal.Message);
            }

            return 0;
        }
    }
}
