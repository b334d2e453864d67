// Stand-in for what SharePoint's web host does for each request: the user from HTTP Basic authentication
// against the farm file's users, without anonymous access (Microsoft.SharePoint.ApplicationRuntime.SPRequestModule), and the
// service host factory of /_vti_bin services, which gives WCF calls the request's HttpContext
// (Microsoft.SharePoint.Client.Services.MultipleBaseAddressWebServiceHostFactory).
using System;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.ApplicationRuntime
{
    public class SPRequestModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += delegate
            {
                HttpContext context = application.Context;
                string login = "";
                string header = context.Request.Headers["Authorization"];
                if (header != null && header.StartsWith("Basic "))
                {
                    string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
                    SPFarm farm = SPFarm.Local;
                    SPFarmUser user;
                    // Logins match case-sensitively here, as Users uses the default string
                    // comparer, while SharePoint takes login names regardless of case; the
                    // password must equal the Password attribute, which is empty when absent.
                    if (farm != null && farm.Users.TryGetValue(pair[0], out user) && user.Password == pair[1]) login = user.Login;
                }
                if (login == "")
                {
                    // No anonymous access: ask for credentials
                    context.Response.StatusCode = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"SharePoint\"");
                    application.CompleteRequest();
                    return;
                }
                context.User = new GenericPrincipal(new GenericIdentity(login, "Basic"), new string[0]);
            };
        }

        public void Dispose() { }
    }
}

namespace Microsoft.SharePoint.Client.Services
{
    public class MultipleBaseAddressWebServiceHostFactory : ServiceHostFactory
    {
        public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            Type service = System.Web.Compilation.BuildManager.GetType(constructorString, true);
            WebServiceHost host = new WebServiceHost(service, baseAddresses);
            // Builds one endpoint on a plain WebHttpBinding at the service's address, plus the
            // Mono request and reply handling and the HttpContext behavior, neither of which
            // SharePoint's factory adds.
            ServiceEndpoint endpoint = host.AddServiceEndpoint(service, new WebHttpBinding(), "");
            endpoint.Behaviors.Add(new MonoWebHttpBehavior());
            endpoint.Behaviors.Add(new RequestContextBehavior());
            return host;
        }

        // Reads the parameters of GET operations from the query string as ASP.NET does (Mono's UriTemplate
        // unescapes the whole query before splitting it at '&' and '='), and those of a POST from the members
        // of its JSON body (Mono's wrapped JSON formatter fails on objects of extension data)
        class MonoWebHttpBehavior : WebHttpBehavior
        {
            protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operation, ServiceEndpoint endpoint)
            {
                IDispatchMessageFormatter formatter = base.GetRequestDispatchFormatter(operation, endpoint);
                return new MonoWebHttpFormatter(operation, formatter, GetQueryStringConverter(operation));
            }

            // A void operation answers JSON null: Mono's HTTP reply fails on an empty body
            protected override IDispatchMessageFormatter GetReplyDispatchFormatter(OperationDescription operation, ServiceEndpoint endpoint)
            {
                return new MonoWebHttpFormatter(operation, base.GetReplyDispatchFormatter(operation, endpoint), GetQueryStringConverter(operation));
            }

            // A failed request answers its status with JSON null: Mono's fault reply fails on a web endpoint and stops the host
            protected override void AddServerErrorHandlers(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
                endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new StatusErrorHandler());
            }
        }

        class StatusErrorHandler : IErrorHandler
        {
            public bool HandleError(Exception error) { return false; }

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                fault = MonoWebHttpFormatter.JsonNullReply(version);
                // Every failure answers JSON null, with 400 for a ProtocolException, such as a
                // query value that does not convert, and 500 for anything else; the exception's
                // text never reaches the client.
                HttpResponseMessageProperty status = new HttpResponseMessageProperty { StatusCode = error is ProtocolException ? System.Net.HttpStatusCode.BadRequest : System.Net.HttpStatusCode.InternalServerError };
                status.Headers[System.Net.HttpResponseHeader.ContentType] = "application/json";
                fault.Properties.Add(HttpResponseMessageProperty.Name, status);
            }
        }

        class MonoWebHttpFormatter : IDispatchMessageFormatter
        {
            readonly OperationDescription operation;
            readonly IDispatchMessageFormatter inner;
            readonly QueryStringConverter converter;

            public MonoWebHttpFormatter(OperationDescription operation, IDispatchMessageFormatter inner, QueryStringConverter converter)
            {
                this.operation = operation;
                this.inner = inner;
                this.converter = converter;
            }

            public void DeserializeRequest(Message message, object[] parameters)
            {
                if (operation.Behaviors.Find<WebGetAttribute>() == null)
                {
                    System.Xml.XmlDictionaryReader body = message.GetReaderAtBodyContents();
                    body.ReadStartElement("root");
                    while (body.IsStartElement())
                    {
                        MessagePartDescription part = operation.Messages[0].Body.Parts.FirstOrDefault(p => p.Name == body.LocalName);
                        if (part == null) body.Skip();
                        else parameters[part.Index] = new System.Runtime.Serialization.Json.DataContractJsonSerializer(part.Type, part.Name).ReadObject(body);
                    }
                    return;
                }
                System.Collections.Specialized.NameValueCollection query = HttpUtility.ParseQueryString(message.Headers.To.Query);
                foreach (MessagePartDescription part in operation.Messages[0].Body.Parts)
                {
                    string value = query[part.Name];
                    try
                    {
                        parameters[part.Index] = value == null
                            ? (part.Type.IsValueType ? Activator.CreateInstance(part.Type) : null)
                            : converter.ConvertStringToValue(value, part.Type);
                    }
                    catch (Exception e) { throw new ProtocolException("Bad value of " + part.Name, e); }
                }
            }

            public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
            {
                if (operation.Messages[1].Body.ReturnValue.Type == typeof(void))
                {
                    Message reply = JsonNullReply(messageVersion);
                    WebOperationContext.Current.OutgoingResponse.ContentType = "application/json";
                    return reply;
                }
                return inner.SerializeReply(messageVersion, parameters, result);
            }

            internal static Message JsonNullReply(MessageVersion messageVersion)
            {
                Message reply = Message.CreateMessage(messageVersion, null, new JsonNull());
                reply.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
                return reply;
            }
        }

        class JsonNull : BodyWriter
        {
            public JsonNull() : base(true) { }

            protected override void OnWriteBodyContents(System.Xml.XmlDictionaryWriter writer)
            {
                writer.WriteStartElement("root");
                writer.WriteAttributeString("type", "null");
                writer.WriteEndElement();
            }
        }

        // Sets HttpContext.Current to the request's context around each operation
        class RequestContextBehavior : IEndpointBehavior, ICallContextInitializer
        {
            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher dispatcher)
            {
                foreach (DispatchOperation operation in dispatcher.DispatchRuntime.Operations)
                    operation.CallContextInitializers.Add(this);
            }

            public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
            {
                HttpContext previous = HttpContext.Current;
                object request = OperationContext.Current.RequestContext;
                object info = request.GetType().GetProperty("Context", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(request, null);
                HttpContext.Current = (HttpContext)info.GetType().GetProperty("Source", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(info, null);
                return previous;
            }

            public void AfterInvoke(object correlationState) { HttpContext.Current = (HttpContext)correlationState; }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection parameters) { }
            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime runtime) { }
            public void Validate(ServiceEndpoint endpoint) { }
        }
    }
}
