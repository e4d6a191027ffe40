/*
 * Checks each incoming WCF request on an endpoint for a bearer token in the Authorization header,
 * and adds a wildcard CORS origin header to each reply. The endpoint behavior registers itself
 * with the dispatch runtime as a message inspector. AfterReceiveRequest then runs before each
 * operation and BeforeSendReply runs after it. Any failure while reading or validating the token
 * reaches the caller as HTTP 401.
 */
using LandeRen.Foundation.Security.JWT;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Net;

namespace LandeRen.Foundation.Common.Jwt
{
    public class JwtValidationEndpointBehavior : IEndpointBehavior, IDispatchMessageInspector
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
            // NOP
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // NOP
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // The same instance is registered, so one object serves every request on this endpoint
            // and holds no per-request fields.
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
        }

        public void Validate(ServiceEndpoint endpoint)
        {
            // NOP
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            ValidateJwtToken(request);

            // This null correlation state is what BeforeSendReply later receives, and that method
            // does not use it.
            return null;
        }

        private bool ValidateJwtToken(Message request)
        {
            try
            {
                HttpRequestMessageProperty requestProperty = request.Properties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
                string authHeader = requestProperty.Headers["Authorization"];

                // ToLower makes the scheme check case-insensitive, and Contains accepts the text
                // anywhere in the header.
                if (authHeader == null || !authHeader.ToLower().Contains("bearer "))
                {
                    Log.WriteError($"{GetType()}: No Authorization Header.");
                    throw new WebFaultException(HttpStatusCode.Unauthorized);
                }

                // The token is the second space-separated piece, so "Bearer abc" splits to
                // ["Bearer", "abc"] and yields "abc".
                string token = authHeader.Split(' ')[1].Trim();
                ComponentAuthService.GetInstance(true).ValidateToken(token);

                return true;
            }
            catch (System.Exception ex)
            {
                // This also catches the WebFaultException thrown above and errors such as a
                // missing HTTP request property, so each failure is logged and rethrown as a new
                // 401.
                Log.WriteError(ex);
                throw new WebFaultException(HttpStatusCode.Unauthorized);
            }
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {

            object outHeaderPropertyValue;
            HttpResponseMessageProperty responseMessageProperty = new HttpResponseMessageProperty();

            // An existing response property is reused and removed first, so the Add below does not
            // collide with the same key.
            if (reply.Properties.TryGetValue(HttpResponseMessageProperty.Name, out outHeaderPropertyValue))
            {
                responseMessageProperty = outHeaderPropertyValue as HttpResponseMessageProperty;
                reply.Properties.Remove(HttpResponseMessageProperty.Name);
            }

            responseMessageProperty.Headers["Access-Control-Allow-Origin"] = "*";
            reply.Properties.Add(HttpResponseMessageProperty.Name, responseMessageProperty);
        }
    }
}
