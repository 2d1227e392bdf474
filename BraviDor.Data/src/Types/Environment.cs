/*
 * One environment's configuration as read from its share folder: the objects it holds and its
 * global variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraviDor.Data.Types
{
    public class Environment
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Path { get; set; }
        public string Prefix { get; set; }
        public int OrderNumber { get; set; }
        public EnvironmentType Type { get; set; }
        public bool IsReportingEnabled { get; set; }
        public Version Version { get; set; }
        public Credentials ServiceAccount { get; set; }

        public List<ActionItemTemplate> ActionItemTemplates { get; set; } = new List<ActionItemTemplate>();
        public List<Collection> Collections { get; set; } = new List<Collection>();
        public List<Computer> Computers { get; set; } = new List<Computer>();
        public List<ConfigurationCategory> ConfigurationCategories { get; set; } = new List<ConfigurationCategory>();
        public List<EventMap> EventMap { get; set; } = new List<EventMap>();
        public List<Event> Events { get; set; } = new List<Event>();
        public List<Filter> Filters { get; set; } = new List<Filter>();
        public List<Layer> Layers { get; set; } = new List<Layer>();
        public List<PackageCategory> PackageCategories { get; set; } = new List<PackageCategory>();
        public List<Package> Packages { get; set; } = new List<Package>();
        public List<Plugin> Plugins { get; set; } = new List<Plugin>();
        public List<UserTargetedLayer> UserTargetedLayers { get; set; } = new List<UserTargetedLayer>();

        /// <summary>
        /// The global variables of all packages and plugins.
        /// </summary>
        public List<Variable> Variables { get; set; } = new List<Variable>();

        /// <summary>
        /// The package or plugin with this id, else null.
        /// </summary>
        public Component GetComponent(Guid componentId)
        {
            return (Component)Packages.FirstOrDefault(p => p.Id == componentId) ?? Plugins.FirstOrDefault(p => p.Id == componentId);
        }

        public Variable GetVariable(Guid variableId, Guid parentId)
        {
            return Variables.FirstOrDefault(v => v.Id == variableId && v.ParentId == parentId);
        }

        public Variable GetGlobalVariable(Guid variableId, Guid parentId) => GetVariable(variableId, parentId);

        public List<Variable> GetGlobalVariables(Guid componentId) => Variables.Where(v => v.ParentId == componentId).ToList();

        public IEnumerable<Computer> GetComputers(Guid collectionId) => Computers.Where(c => c.CollectionId == collectionId);

        /// <summary>
        /// Where an imported file is: {name}.{id}{extension} in its package's Files folder or in
        /// the environment's config\files folder, or under its old name {name}.{id} there; a
        /// file found nowhere gets the config\files path.
        /// </summary>
        public string GetImportedFilePath(ImportedFile file)
        {
            return GetImportedItemPath(file, $"{System.IO.Path.GetFileNameWithoutExtension(file.Name)}.{file.Id}{System.IO.Path.GetExtension(file.Name)}");
        }

        /// <summary>
        /// Where an imported folder is, as {name}.{id}.zip beside the imported files.
        /// </summary>
        public string GetImportedFolderPath(ImportedFolder folder) => GetImportedItemPath(folder, $"{folder.Name}.{folder.Id}.zip");

        private string GetImportedItemPath(ImportedFileSystemObject item, string storedName)
        {
            // Joined as Directory.GetFiles joins a folder and a name, so callers can compare the two.
            var places = new[]
            {
                GetComponent(item.PackageGuid) is Package ? System.IO.Path.Combine($@"{Path}\config\packages\{item.PackageGuid}\Files", storedName) : null,
                System.IO.Path.Combine($@"{Path}\config\files", storedName),
                System.IO.Path.Combine($@"{Path}\config\files", $"{item.Name}.{item.Id}")
            };
            return places.FirstOrDefault(place => place != null && System.IO.File.Exists(place)) ?? places[1];
        }
    }
}
