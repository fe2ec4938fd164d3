/*
 * Builds the source of a jQuery-based JavaScript client for a WCF web endpoint.
 * CreateJQueryJavaScript walks the endpoint's contract operations and keeps those with a
 * WebInvokeAttribute and a same-named public method on TType. Each GET or POST operation becomes a
 * small function, made from GetTemplate or PostTemplate by GenerateMethod, and the functions are
 * spliced into LibraryTemplate with their exported names. In the script, the shared getRequest and
 * postRequest helpers send JSON with caching off and time each call. They log a success through
 * ralsaro.log as an error above 10000 ms total, a warning above 3000 ms, and debug otherwise, and
 * they log a failure themselves when no error callback is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Text;

namespace CALREFEN.Common.Network.Web
{
    /// <summary>
    /// Contains the logic to generate JavaScript code based
    /// on a WCF <see cref="ServiceEndpoint"/> and corresponding
    /// platform-specific service contract.
    /// </summary>
    public static class WebHttpJavascriptGenerator
    {
        /// <summary>
        /// JavaScript to generate.
        /// </summary>
        private const string LibraryTemplate =
@"var {namespace} = window.{namespace} || {};
{namespace}.rpc = (function ($, undefined )
{
    ""use strict"";

    // The name of the script.
    var CurrentScriptName = document.currentScript ? document.currentScript.src : '{namespace}.rpc';

    var origin = window.location.origin.split(':');
    var target = origin[0] + ':' + origin[1] + '{uri_base}';

    function getBaseUrl()
    {
        return target;
    }

    function getRequest(url, successCallback, errorCallback, timeout)
    {
        if (timeout === undefined)
            timeout = 0;

        var start = new Date();

        return $.ajax({
            type: 'GET',
            url: url,
            contentType: 'application/json; charset=utf-8',
            cache: false,
            success:
                function (responseData)
                {
                    var responded = new Date();
                    var responseTime = responded.getTime() - start.getTime();

                    if (successCallback != undefined)
                        successCallback(responseData);

                    var end = new Date();
                    var callbackTime = end.getTime() - responded.getTime();
                    var totalTime = end.getTime() - start.getTime();

                    var processingTime = responseData.ProcessingTime;

                    var message = ""GET request succeeded. URL: "" + url + "", processing time: "" + processingTime + ""ms, response time: "" + responseTime + ""ms, callback time: "" + callbackTime + ""ms, total time: "" + totalTime + ""ms."";
                    if (totalTime > 10000)
                        ralsaro.log.error(""Long running "" + message);
                    else if (totalTime > 3000)
                        ralsaro.log.warning(message);
                    else
                        ralsaro.log.debug(message);
                },
            error:
                function(jqXhr, textStatus, errorThrown)
                {
                    if (errorCallback == undefined)
                    {
                        var message;

                        if (jqXhr != null)
                            message = jqXhr.statusText;
                        else if (errorThrown != undefined)
                            message = errorThrown + '(' + textStatus + ')';
                        else
                            message = 'Unknown error performing request on ' + url;

                        ralsaro.log.error(message, CurrentScriptName);
                    }
                    else
                    {
                        errorCallback(jqXhr, textStatus, errorThrown);
                    }
                },
            timeout: timeout
        });
    }

    function postRequest(url, requestData, successCallback, errorCallback, timeout)
    {
        if (timeout === undefined)
            timeout = 0;

        var start = new Date();

        return $.ajax({
            type: 'POST',
            url: url,
            contentType: 'application/json; charset=utf-8',
            cache: false,
            data: JSON.stringify(requestData),
            success:
                function (responseData)
                {
                    var responded = new Date();
                    var responseTime = responded.getTime() - start.getTime();

                    if (successCallback != undefined)
                        successCallback(responseData);

                    var end = new Date();
                    var callbackTime = end.getTime() - responded.getTime();
                    var totalTime = end.getTime() - start.getTime();

                    var processingTime = responseData.ProcessingTime;

                    var message = ""POST request succeeded. URL: "" + url + "", processing time: "" + processingTime + ""ms, response time: "" + responseTime + ""ms, callback time: "" + callbackTime + ""ms, total time: "" + totalTime + ""ms."";
                    if (totalTime > 10000)
                        ralsaro.log.error(""Long running "" + message);
                    else if (totalTime > 3000)
                        ralsaro.log.warning(message);
                        else
                    ralsaro.log.debug(message);
                },
            error:
                function (jqXhr, textStatus, errorThrown)
                {
                    if (errorCallback == undefined)
                    {
                        var message;

                        if (jqXhr != null)
                            message = jqXhr.statusText;
                        else if (errorThrown != undefined)
                            message = errorThrown + '(' + textStatus + ')';
                        else
                            message = 'Unknown error performing request on ' + url;

                        ralsaro.log.error(message, CurrentScriptName);
                    }
                    else
                    {
                        errorCallback(jqXhr, textStatus, errorThrown);
                    }
                },
            timeout: timeout
        });
    }

{methods}

    return { getBaseUrl: getBaseUrl, {interface} }
}
(jQuery));";

        /// <summary>
        /// JavaScript method corresponding to a GET operation.
        /// </summary>
        private const string GetTemplate =
@"    function {method_name}(successCallback, errorCallback, timeout)
    {
        return getRequest(target + '{uri_method}', successCallback, errorCallback, timeout);
    }";

        /// <summary>
        /// JavaScript method body corresponding to a POST operation.
        /// </summary>
        private const string PostTemplate =
@"    function {method_name}(requestData, successCallback, errorCallback, timeout)
    {
        return postRequest(target + '{uri_method}', requestData, successCallback, errorCallback, timeout);
    }";

        /// <summary>
        /// Creates a JQuery-oriented JavaScript client based on the metadata available for the specified endpoint.
        /// </summary>
        public static string CreateJQueryJavaScript<TType>(ServiceEndpoint endpoint, string @namespace, 
            params string[] methodsToIgnore)
        {
            string uriBase = string.Format(":{0}{1}", endpoint.Address.Uri.Port, endpoint.Address.Uri.LocalPath);

            OperationDescriptionCollection operations = endpoint.Contract.Operations;

            var type = typeof(TType);

            // The methods in the script.
            var methods = new StringBuilder();

            // The methods that are exposed by the interface.
            var names = new StringBuilder();

            // Iterate over all operations.

            using (IEnumerator<OperationDescription> enumerator = operations.GetEnumerator()) 
            {
                // Operations are visited in the collection's order, which sets the order of the
                // generated functions and of the exported names.
                while (enumerator.MoveNext()) 
                {
                    OperationDescription current = enumerator.Current;

                    // Get the Web Invoke attribute, and
                    // find the reflected method information.

                    var invoke = current.Behaviors.Find<WebInvokeAttribute>();

                    // GetMethod looks up a public method of TType by the operation's name; that
                    // method's Name becomes the basis of the JavaScript function name.
                    var method = type.GetMethod(current.Name);

                    // An operation without a WebInvokeAttribute behaviour, or without a matching
                    // method, produces neither a function nor an exported name.
                    if (invoke != null && method != null)
                    {
                        // Puts a blank line between consecutive functions; the first function gets
                        // no leading break.
                        if (methods.Length != 0) 
                        {
                            methods.AppendLine();
                            methods.AppendLine();
                        }

                        // Convert the C# method name to camel case for javascript.

                        var functionName = ToCamelCase(method.Name);

                        // Add the publically visible
                        // method to the interface.

                        var namesLength = names.Length;
                        // Builds the body of the returned object literal, for example 'getStatus:
                        // getStatus, setMode: setMode'. namesLength marks where this entry starts,
                        // so the entry can be removed again.
                        names.Append(string.Format(names.Length == 0 ? "{0}: {0}" : ", {0}: {0}", functionName));

                        // Generate an empty method for ignored operations.

                        if (methodsToIgnore != null && methodsToIgnore.Contains(method.Name))
                        {
                            // An ignored method still gets an exported name, backed by a
                            // parameterless stub that sends no request and returns undefined.
                            // methodsToIgnore is matched against the C# method name, not the
                            // camel-cased one.
                            methods.Append(
@"    function " + functionName + @"()
    {
        // Ignored.
    }");
                            // Skips the verb switch, so no request function is generated for the
                            // ignored operation.
                            continue;
                        }

                        // The verb string is compared exactly against 'GET' and 'POST', so 'get'
                        // or any other spelling falls through to default.
                        switch (invoke.Method) 
                        {
                            case HTTPMethod.GET:
                                methods.Append(GenerateMethod(GetTemplate, uriBase, invoke.UriTemplate, functionName));
                                break;
                            case HTTPMethod.POST:
                                methods.Append(GenerateMethod(PostTemplate, uriBase, invoke.UriTemplate, functionName));
                                break;
                            // Other verbs add no function body, so their name is not exported.
                            default:
                                // Truncating back to namesLength drops the name appended above, so
                                // the interface never refers to a function that was not generated.
                                // The separator already added to methods stays, but trailing
                                // newlines are trimmed when the script is assembled.
                                names.Length = namesLength;
                                continue;
                        }
                    }
                }
            }

            // Generate the script.
            return LibraryTemplate
                .Replace("{methods}", methods.ToString().TrimEnd(Environment.NewLine.ToCharArray()))
                .Replace("{uri_base}", uriBase)
                .Replace("{interface}", names.ToString())
                .Replace("{namespace}", @namespace);
        }

        /// <summary>
        /// Generates a method based on a method template.
        /// </summary>
        private static string GenerateMethod(string template, string methodBaseUri, string methodTemplate, string methodName)
        {
            // Fills one function template. The operation's UriTemplate is pasted verbatim into a
            // JavaScript string literal that is appended to target, so the template 'status'
            // yields a call to target + 'status'. Plain Replace is needed because the templates'
            // literal JavaScript braces would make string.Format throw.
            return template
                .Replace("{method_name}", methodName)
                .Replace("{uri_base}", methodBaseUri)
                .Replace("{uri_method}", methodTemplate);
        }

        /// <summary>
        /// Converts a string to camel case.
        /// </summary>
        private static string ToCamelCase(this string input)
        {
            // Capacity equals the input length because the output has exactly as many characters
            // as the input.
            var builder = new StringBuilder(input.Length);

            // While next is true, each character is lowered, up to and including the first
            // upper-case one; after that, characters are copied unchanged.
            bool next = true;

            foreach (char c in input)
            {
                // 'GetStatus' gives 'getStatus'. 'IOState' gives 'iOState', since only the leading
                // 'I' is lowered. 'resetAll' gives 'resetall', because 'A' is the first upper-case
                // character and is lowered too.
                builder.Append(next ? char.ToLower(c) : c);

                // Lower-case until an upper-case
                // character is encountered.

                if (char.IsUpper(c))
                {
                    // Cleared once and never set again, so every later upper-case letter keeps its
                    // case.
                    next = false;
                }
            }

            return builder.ToString();
        }
    }
}
