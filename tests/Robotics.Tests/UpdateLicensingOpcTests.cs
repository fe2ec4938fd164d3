/*
 * These tests check three areas against local endpoints. First, the update and system-control
 * clients talk HTTP to a loopback server that returns a canned reply, and the tests then inspect
 * the request it recorded. Second, licence-gated entry points refuse to run in an unlicensed
 * environment. Third, the OPC UA node manager must handle re-creating, removing, browsing and
 * sharing nodes, and two TCP interfaces bound to one endpoint must share a single server.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using CALREFEN.Babel;
using System.Text;
using CALREFEN.Licensing;
using CALREFEN.Licensing.Thales;
using CALREFEN.Opc.Ua;
using CALREFEN.Opc.Ua.Server;
using CALREFEN.Toolkit.Composables;
using Opc.UaFx;
using Opc.UaFx.Server;
using Update.SystemControlApi;
using Update.UpdateApi;
using Xunit;

namespace Robotics.Tests
{
	public class UpdateLicensingOpcTests
	{
		[Fact]
		public void UpdateNetworkClient_GetSystemName_ReadsJsonReply()
		{
			// The reply is a JSON body, so the client must parse the string out of it rather than
			// return the raw text.
			using var server = new LoopbackHttpServer(LoopbackHttpServer.Json("PC000123"));
			string name;
			using (var client = new UpdateNetworkClient(new EndpointAddress($"http://127.0.0.1:{server.Port}/")))
			{
				// The call goes through the IUpdateService interface, which the client implements.
				IUpdateService service = client;
				name = service.GetSystemName();
			}
			// The server is disposed before the assertions, so the recorded path is read once it
			// has stopped. The using declaration disposes it a second time at the end of the
			// scope.
			server.Dispose();

			Assert.Equal("/GetSystemName", server.Path);
			Assert.Equal("PC000123", name);
		}

		[Fact]
		public void SystemControlNetworkClient_PutFile_PostsContentToPath()
		{
			using var server = new LoopbackHttpServer(Array.Empty<byte>());
			using (var client = new SystemControlNetworkClient("127.0.0.1", server.Port))
			{
				// The target path and the file content go out separately. The path travels in the
				// query string and the content in the POST body.
				client.PutFile(@"C:\Reset.bat", Encoding.ASCII.GetBytes("echo reset"));
			}
			server.Dispose();

			Assert.Equal("/SystemControl/PutFile", server.Path);
			Assert.Equal("POST", server.Method);
			Assert.Equal(@"C:\Reset.bat", server.Query["path"]);
			Assert.Equal("echo reset", Encoding.ASCII.GetString(server.RequestBody));
		}

		[Fact]
		public void SystemControlNetworkClient_GetFile_ErrorStatusBecomesFault()
		{
			// The server answers with status 500 and a plain-text body. The client is expected to
			// turn that body into the FaultException message.
			using var server = new LoopbackHttpServer(Encoding.UTF8.GetBytes("File not found"), 500);
			using var client = new SystemControlNetworkClient("127.0.0.1", server.Port);

			var fault = Assert.Throws<FaultException>(() => client.GetFile(@"C:\ProgramData\SerialNumber"));
			Assert.Equal("File not found", fault.Message);
		}

		[Fact]
		public void ThalesLicensingService_RefusesFeatureWithoutLicence()
		{
			ILicensingService service = ThalesLicensingService.GetInstance();

			// The test environment holds no licence, so the check must return false rather than
			// throw.
			Assert.False(service.IsLicensed(new LicenseFeature("MI_OSS_GalmeDor", "1.0")));
		}

		[Fact]
		public void OpcUaFxAdvancedHelper_SetLicense_RefusesWithoutFullLicence()
		{
			Assert.Throws<LocalizableException>(() => OpcUaFxAdvancedHelper.SetLicense());
		}

		[Fact]
		public void OpcUaServerTagMappedIOInterface_RefusesToOpenWithoutFrameworkLicence()
		{
			// The interface creates its OPC UA server service on init; the framework licence check stays in force.
			var ioInterface = new OpcUaServerTagMappedIOInterface { IpAddress = "127.0.0.1", Port = 48401, ServerName = "Test" };
			// Init fails with LocalizableException when the framework licence is missing, rather
			// than opening the server.
			Assert.Throws<LocalizableException>(() => ioInterface.Init());
		}

		[Fact]
		public void OpcUaServerNodeManager_RecreatedNodeReadsItsNewInitialValue()
		{
			var manager = new OpcUaServerNodeManager("http://test/opc/", null);
			var context = new OpcContext();
			// The sequence is create with 5, remove, then create again with 9. The read must
			// return 9, not the value left over from the first node.
			manager.CreateVariableNode(context, "Line.Count", 5);
			manager.RemoveNode(context, "Line.Count");
			manager.CreateVariableNode(context, "Line.Count", 9);

			Assert.Equal(9, manager.ReadNodeValue("Line.Count"));
		}

		[Fact]
		public void OpcUaServerNodeManager_RemovesVariableUnderRootNode()
		{
			var root = new OpcUaTagInformation(new OpcDataVariableNode<int>(null, "Root", "Root", 0));
			var manager = new OpcUaServerNodeManager("http://test/opc/", new[] { root });
			// Each OPC test uses its own port so that its server can start alongside the others.
			using var server = new OpcServer(new Uri("opc.tcp://127.0.0.1:48402/"), manager);
			server.Start();
			var context = new OpcContext();
			manager.CreateVariableNode(context, "ns=0;s=Root.Count", 5);

			manager.RemoveNode(context, "ns=0;s=Root.Count");

			Assert.False(manager.ExistsNode("ns=0;s=Root.Count"));
			// Removing the child must leave its parent root node in place.
			Assert.True(manager.ExistsNode("ns=0;s=Root"));
		}

		[Fact]
		public void OpcUaServerNodeManager_BrowsesOnlyVariablesUnderTheRootNode()
		{
			var root = new OpcUaTagInformation(new OpcDataVariableNode<int>(null, "Root", "Root", 0));
			var manager = new OpcUaServerNodeManager("http://test/opc/", new[] { root });
			using var server = new OpcServer(new Uri("opc.tcp://127.0.0.1:48403/"), manager);
			server.Start();
			var context = new OpcContext();
			manager.CreateVariableNode(context, "ns=0;s=Root.Count", 5);
			// Line.Count is not under the root, so browsing the root must return only Root.Count.
			manager.CreateVariableNode(context, "Line.Count", 7);

			var tag = Assert.Single(manager.GetAllNodeInformation(root));
			Assert.Equal("Root.Count", tag.Name);
		}

		[Fact]
		public void OpcUaServerNodeManager_SharesNestedFolderWithNamespacePrefix()
		{
			var manager = new OpcUaServerNodeManager("http://test/opc/", null);
			var context = new OpcContext();
			manager.CreateVariableNode(context, "Plant.2:Line.Speed", 5);
			manager.CreateVariableNode(context, "Plant.2:Line.Count", 7);

			// Both ids share the Plant.2:Line prefix, so there should be one folder holding two
			// children, not two separate folders.
			Assert.Equal(2, manager.GetNodeForExternalOrOpcId("Plant.2:Line").Children().Count());
		}

		[Fact]
		public void ZenlelioTcpServerTagMappedIOInterfaces_OnOneEndpointShareItsServer()
		{
			int FreePort()
			{
				// Binding to port 0 makes the OS pick a free port. Stopping the listener releases
				// it for the interfaces to use.
				var listener = new TcpListener(IPAddress.Loopback, 0);
				listener.Start();
				var port = ((IPEndPoint)listener.LocalEndpoint).Port;
				listener.Stop();
				return port;
			}

			int controlPort = FreePort(), statusPort = FreePort();
			var first = new ZenlelioTcpServerTagMappedIOInterface { IPAddress = "127.0.0.1", ControlPortNumber = controlPort, StatusPortNumber = statusPort };
			var second = new ZenlelioTcpServerTagMappedIOInterface { IPAddress = "127.0.0.1", ControlPortNumber = controlPort, StatusPortNumber = statusPort };
			Assert.True(first.Init());
			try
			{
				Assert.True(second.Init());
				// After the second interface de-inits, the connect on the next line succeeds only
				// if the first interface's shared server is still listening.
				second.DeInit();
				using var control = new TcpClient("127.0.0.1", controlPort);
			}
			finally
			{
				// The first interface is de-initialised in finally, so its ports are released even
				// when an assertion fails.
				first.DeInit();
			}
		}
	}
}
