using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using BraviDor.PowerShellHost;
using BraviDor.PowerShellHost.Utilities;
using BraviDor.PowerShellHost.Utilities.Events;
using Xunit;

namespace Net10Tests
{
    public class PowerShellHostTests
    {
        private static (AMPSHostDefaultUI ui, List<PoshWriteEventArgs> writes, List<PoshWriteProgressEventArgs> progress) RecordingUi()
        {
            var ui = new AMPSHostDefaultUI();
            var writes = new List<PoshWriteEventArgs>();
            var progress = new List<PoshWriteProgressEventArgs>();
            ui.OnWrite += (s, e) => writes.Add(e);
            ui.OnWriteProgress += (s, e) => progress.Add(e);
            return (ui, writes, progress);
        }

        [Fact]
        public void ScriptRunsInTheCustomHost()
        {
            using (var shell = new AMPowerShell("TestHost", null, new AMPSHostDefaultUI()))
            {
                Assert.Equal(3, shell.InvokeCommand("1+2").Single().BaseObject);
                Assert.Equal(new[] { "a", "b" }, shell.InvokeCommand("'a','b'").Select(o => o.BaseObject));
                Assert.Equal("TestHost", shell.InvokeCommand("$Host.Name").Single().BaseObject);
            }
        }

        [Fact]
        public void ModulesArePassedInAndImported()
        {
            var module = Path.Combine(Path.GetTempPath(), "AmTest" + Guid.NewGuid().ToString("N") + ".psm1");
            File.WriteAllText(module, "function Get-Answer { 42 }");
            using (var shell = new AMPowerShell("TestHost", new[] { module }, new AMPSHostDefaultUI()))
            {
                Assert.Equal(42, shell.InvokeCommand("Get-Answer").Single().BaseObject);
            }
        }

        [Fact]
        public void ErrorsSurfaceAsExceptions()
        {
            using (var shell = new AMPowerShell("TestHost", null, new AMPSHostDefaultUI()))
            {
                var written = Assert.Throws<Exception>(() => shell.InvokeCommand("Write-Error 'boom here'"));
                Assert.Contains("boom here", written.Message);
                var stopped = Assert.ThrowsAny<Exception>(() => shell.InvokeCommand("Get-Item -Path '/no/such/item' -ErrorAction Stop"));
                Assert.IsType<ItemNotFoundException>(stopped);
            }
        }

        [Fact]
        public void HostOutputReachesTheUi()
        {
            var (ui, writes, progress) = RecordingUi();
            using (var shell = new AMPowerShell("TestHost", null, ui))
            {
                shell.InvokeCommand("Write-Host 'hi'; Write-Warning 'careful'; Write-Progress -Activity 'act' -Status 'half' -PercentComplete 50");
            }
            Assert.Contains(writes, w => w.Message.Contains("hi") && w.MessageType == MessageType.Info);
            Assert.Contains(writes, w => w.Message.Contains("careful") && w.MessageType == MessageType.Warning);
            Assert.Contains(progress, p => p.Message == "act" && p.Details == "half" && p.PercentCompleted == 50);
        }

        [Fact]
        public void ColouredAndFormattedOutputReachesTheUiAsPlainLines()
        {
            var (ui, writes, _) = RecordingUi();
            using (var shell = new AMPowerShell("TestHost", null, ui))
            {
                shell.InvokeCommand("Write-Host 'red text' -ForegroundColor Red");
                Assert.Equal(new[] { "red text" }, writes.Select(w => w.Message));
                shell.InvokeCommand("Get-ChildItem '" + Path.GetTempPath() + "' | Select-Object -First 2 | Out-Host");
            }
            Assert.True(writes.Count > 1);
            Assert.DoesNotContain(writes, w => w.Message.Contains("\u001b"));
        }

        [Fact]
        public void GetPsObjectListHandlesOneManyAndNull()
        {
            var one = new PSObject(1);
            Assert.Equal(new[] { one }, AmPowerShellUtilities.GetPsObjectList(one));
            Assert.Equal(2, AmPowerShellUtilities.GetPsObjectList(new object[] { one, new PSObject(2) }).Count());
            Assert.Null(AmPowerShellUtilities.GetPsObjectList(null));
        }
    }
}
