using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AM.Utilities;
using AM.Utilities.SMPurge;
using CSI.Core;
using Stubs;
using Xunit;

namespace Net48Tests
{
    /// <summary>
    /// The SQL jobs against the SQL Server stand-in in stubs/, listening on a free loopback port.
    /// </summary>
    public class SqlTests
    {
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void OpenConnectionReturnsAnOpenConnection()
        {
            int port = FreePort();
            using (new SqlServerStandIn(port))
            using (var connection = Util.OpenConnection($"Data Source=127.0.0.1,{port};User ID=sa;Password=pw;Connect Timeout=5", 2, 0.001))
            {
                Assert.Equal(ConnectionState.Open, connection.State);
            }
        }

        [Fact]
        public void PurgeStandardsCallsThePurgeProcedure()
        {
            int port = FreePort();
            var ids = new List<Guid> { Guid.NewGuid(), Guid.NewGuid() };
            PropertyBag.Instance.Properties["*CSI.ReportingServer.DBParams.ConnectionString"] = $"Data Source=127.0.0.1,{port};User ID=sa;Password=pw;Connect Timeout=5";
            using (var server = new SqlServerStandIn(port))
            {
                SMPurgeHelper.PurgeStandards(ids);

                var call = server.Received.Single(r => r.ProcedureName != null);
                Assert.Equal("[dbo].[spPurgeUDMData]", call.ProcedureName);
                Assert.Equal(SMPurgeHelper.GetPurgeDefinitionXml(ids), call.Parameters["@PurgeDefinition"]);
                Assert.Equal(1, Convert.ToInt32(call.Parameters["@IgnoreRetentionDays"]));
            }
        }
    }
}
