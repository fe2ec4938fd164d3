// Stand-in for the CoreWCF packages (the WCF service host for ASP.NET Core), which are not served
// here. It holds only the members that CALREFEN.Platform.Windows calls: bindings, faults and
// messages, the behaviour and dispatcher interfaces, and the hosting extensions. It is a plain
// stand-in for a service host: bindings and behaviours keep their settings and services are
// registered, but no endpoint is opened and no message is dispatched.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Xml;
using CoreWCF.Channels;
using CoreWCF.Description;
using CoreWCF.Dispatcher;

namespace CoreWCF
{
	/// <summary>
	/// Imitates the CoreWCF types that the service host code uses: bindings, faults, messages,
	/// behaviours and dispatchers only hold the values given to them. AddServiceModelServices
	/// registers a ServiceBuilder singleton, and UseServiceModel passes it to the configure
	/// callback, which records services and endpoints in its lists. Unlike CoreWCF, no endpoint is
	/// opened and no message is dispatched.
	/// </summary>
	public enum SecurityMode
	{
		None = 0,
		Transport = 1,
		Message = 2,
		TransportWithMessageCredential = 3,
	}

	public enum TransferMode
	{
		Buffered = 0,
		Streamed = 1,
		StreamedRequest = 2,
		StreamedResponse = 3,
	}

	/// <summary>A binding over TCP.</summary>
	public class NetTcpBinding : Binding
	{
		public NetTcpBinding(SecurityMode securityMode)
		{
			SecurityMode = securityMode;
		}

		public SecurityMode SecurityMode { get; }

		public TransferMode TransferMode { get; set; }

		public long MaxReceivedMessageSize { get; set; }

		public int MaxBufferSize { get; set; }

		public XmlDictionaryReaderQuotas ReaderQuotas { get; } = new XmlDictionaryReaderQuotas();
	}

	/// <summary>The text of a fault.</summary>
	public class FaultReason
	{
		public FaultReason(string text)
		{
			Text = text;
		}

		public string Text { get; }
	}

	/// <summary>A fault sent to the client.</summary>
	public class FaultException : Exception
	{
		public FaultException(FaultReason reason) : base(reason?.Text)
		{
			Reason = reason;
		}

		public FaultReason Reason { get; }

		public virtual string Action => null;

		public virtual MessageFault CreateMessageFault() => new MessageFault(Reason, null);
	}

	/// <summary>A fault that carries a detail object.</summary>
	public class FaultException<TDetail> : FaultException
	{
		public FaultException(TDetail detail, FaultReason reason) : base(reason)
		{
			Detail = detail;
		}

		public TDetail Detail { get; }

		public override MessageFault CreateMessageFault() => new MessageFault(Reason, Detail);
	}

	/// <summary>Base of a service host; holds its channel dispatchers.</summary>
	public abstract class ServiceHostBase
	{
		public Collection<ChannelDispatcherBase> ChannelDispatchers { get; } = new Collection<ChannelDispatcherBase>();
	}
}

namespace CoreWCF.Web
{
	/// <summary>Marks an operation as callable by HTTP verbs.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class WebInvokeAttribute : Attribute, IOperationBehavior
	{
		public string Method { get; set; }

		public string UriTemplate { get; set; }
	}
}

namespace CoreWCF.Channels
{
	/// <summary>Base of all bindings.</summary>
	public abstract class Binding
	{
		public TimeSpan CloseTimeout { get; set; }

		public TimeSpan OpenTimeout { get; set; }

		public TimeSpan SendTimeout { get; set; }

		public TimeSpan ReceiveTimeout { get; set; }
	}

	public class BindingParameterCollection : Collection<object>
	{
	}

	/// <summary>SOAP and addressing version of a message.</summary>
	public sealed class MessageVersion
	{
		public static MessageVersion Default { get; } = new MessageVersion();
	}

	/// <summary>The fault part of a message.</summary>
	public class MessageFault
	{
		public MessageFault(FaultReason reason, object detail)
		{
			Reason = reason;
			Detail = detail;
		}

		public FaultReason Reason { get; }

		public object Detail { get; }
	}

	/// <summary>Headers of a message.</summary>
	public class MessageHeaders
	{
		public string Action { get; set; }
	}

	/// <summary>A message.</summary>
	public class Message
	{
		public MessageVersion Version { get; private set; }

		public MessageFault Fault { get; private set; }

		public MessageHeaders Headers { get; } = new MessageHeaders();

		public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

		public static Message CreateMessage(MessageVersion version, MessageFault fault, string action)
		{
			var message = new Message { Version = version, Fault = fault };
			message.Headers.Action = action;
			return message;
		}
	}

	/// <summary>The HTTP part of a reply.</summary>
	public sealed class HttpResponseMessageProperty
	{
		public static string Name => "httpResponse";

		public WebHeaderCollection Headers { get; } = new WebHeaderCollection();
	}
}

namespace CoreWCF.Description
{
	public interface IOperationBehavior
	{
	}

	public interface IEndpointBehavior
	{
		void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters);

		void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime);

		void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher);

		void Validate(ServiceEndpoint endpoint);
	}

	public interface IServiceBehavior
	{
		void Validate(ServiceDescription description, ServiceHostBase serviceHostBase);

		void AddBindingParameters(ServiceDescription description, ServiceHostBase serviceHostBase,
			Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters);

		void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase serviceHostBase);
	}

	public class OperationDescription
	{
		public OperationDescription(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public IDictionary<Type, IOperationBehavior> OperationBehaviors { get; } = new Dictionary<Type, IOperationBehavior>();
	}

	public class ContractDescription
	{
		public Collection<OperationDescription> Operations { get; } = new Collection<OperationDescription>();
	}

	public class ServiceEndpoint
	{
		public ServiceEndpoint(ContractDescription contract)
		{
			Contract = contract;
		}

		public ContractDescription Contract { get; }
	}

	public class ServiceDescription
	{
		public Collection<ServiceEndpoint> Endpoints { get; } = new Collection<ServiceEndpoint>();
	}
}

namespace CoreWCF.Dispatcher
{
	public interface IErrorHandler
	{
		bool HandleError(Exception error);

		void ProvideFault(Exception error, MessageVersion version, ref Message fault);
	}

	public interface IDispatchMessageInspector
	{
		object AfterReceiveRequest(ref Message request, object channel, object instanceContext);

		void BeforeSendReply(ref Message reply, object correlationState);
	}

	public class ClientRuntime
	{
	}

	public class DispatchRuntime
	{
		public Collection<IDispatchMessageInspector> MessageInspectors { get; } = new Collection<IDispatchMessageInspector>();
	}

	public class EndpointDispatcher
	{
		public DispatchRuntime DispatchRuntime { get; } = new DispatchRuntime();
	}

	public abstract class ChannelDispatcherBase
	{
	}

	public class ChannelDispatcher : ChannelDispatcherBase
	{
		public Collection<IErrorHandler> ErrorHandlers { get; } = new Collection<IErrorHandler>();
	}
}

namespace CoreWCF.Configuration
{
	using Microsoft.AspNetCore.Builder;
	using Microsoft.AspNetCore.Hosting;
	using Microsoft.Extensions.DependencyInjection;

	/// <summary>Adds services and their endpoints.</summary>
	public interface IServiceBuilder
	{
		IServiceBuilder AddService<TService>() where TService : class;

		IServiceBuilder AddServiceEndpoint<TService, TContract>(Binding binding, string address);
	}

	/// <summary>Records the services and endpoints that are added; no endpoint is opened.</summary>
	public class ServiceBuilder : IServiceBuilder
	{
		public IList<Type> Services { get; } = new List<Type>();

		public IList<(Type Service, Type Contract, Binding Binding, string Address)> Endpoints { get; } =
			new List<(Type, Type, Binding, string)>();

		public IServiceBuilder AddService<TService>() where TService : class
		{
			Services.Add(typeof(TService));
			return this;
		}

		public IServiceBuilder AddServiceEndpoint<TService, TContract>(Binding binding, string address)
		{
			Endpoints.Add((typeof(TService), typeof(TContract), binding, address));
			return this;
		}
	}

	public static class ServiceModelExtensions
	{
		/// <summary>
		/// Only stores the port as a host setting, whereas CoreWCF's UseNetTcp sets up a net.tcp
		/// listener on that port.
		/// </summary>
		public static IWebHostBuilder UseNetTcp(this IWebHostBuilder webHostBuilder, int port) =>
			webHostBuilder.UseSetting("CoreWCF:NetTcpPort", port.ToString());

		public static IServiceCollection AddServiceModelServices(this IServiceCollection services) =>
			services.AddSingleton<ServiceBuilder>();

		public static IApplicationBuilder UseServiceModel(this IApplicationBuilder app, Action<IServiceBuilder> configure)
		{
			// Runs configure once against the registered ServiceBuilder and returns; CoreWCF also
			// builds and opens a host for each service added here.
			configure(app.ApplicationServices.GetRequiredService<ServiceBuilder>());
			return app;
		}
	}
}
