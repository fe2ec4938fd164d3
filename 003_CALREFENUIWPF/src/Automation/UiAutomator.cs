/*
 * Runs text requests written as chains of members, such as MainWindow.FindButton("OK").Click(),
 * against an AutomationRoot. Each request is split by regular expressions into calls and property
 * reads and evaluated left to right by reflection. Each result becomes the target of the next
 * member. The reply is "OK", "OK;" plus the final value's text, or "ERROR;" plus a message.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.Resources.Icons;

namespace CALREFEN.UI.WPF.Automation;

public class UiAutomator : IUiAutomator
{
    private readonly AutomationRoot _root = new();
        
    public void HandleRequest(string request, Action<string> enqueueResponse)
    {
        // The work is queued on the UI dispatcher so reflection over WPF objects runs on their own
        // thread; without a dispatcher nothing runs and no reply is sent.
        _ = Application.Current.Dispatcher?.BeginInvoke(() =>
        {
            var response = DoHandleRequest(request);
            enqueueResponse(response);
        });
    }
        
    private string DoHandleRequest(string? request)
    {
        request = request?.Trim();
        if (string.IsNullOrEmpty(request))
        {
            return "ERROR;Empty request.";
        }

        try
        {
            object? last = _root;
            // Text between matches, such as the dots, is skipped, so only the order of names and
            // calls matters.
            var matches = RequestRegex.Matches(request).Cast<Match>().ToList();
            foreach (var match in matches)
            {
                if (match.Groups["Method"].Success)
                {
                    var methodName = match.Groups["1"].Value;
                    // Lookup is by name alone and includes non-public methods; an overloaded name
                    // makes GetMethod throw, which becomes an error reply.
                    var method = last.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (method == null)
                    {
                        return "ERROR;No method with name '" + methodName + "'.";
                    }

                    object?[] arguments;
                    {
                        var arg = match.Groups["2"];
                        // Group 2 holds one capture per piece inside the parentheses; blank pieces
                        // and commas are dropped, so Foo(1, "a") yields the arguments 1 and "a".
                        arguments = arg.Captures.Cast<Capture>().Select(x => x.Value).Where(x => x.Trim().Length > 0 && x != ",").Select(Convert).ToArray();
                    }
                    try
                    {
                        last = method.Invoke(last, arguments);
                    }
                    catch (TargetInvocationException ex)
                    {
                        // Reflection wraps exceptions from the called method; rethrowing the inner
                        // one puts its own message in the error reply.
                        throw ex.InnerException ?? ex;
                    }
                    // A null result is allowed only from the last member, since no further member
                    // could be looked up on it.
                    if (last != null || match == matches.Last())
                    {
                        // OK
                    }
                    else
                    {
                        return "ERROR;Method '" + methodName + "' returned null.";
                    }
                }
                else if (match.Groups["Property"].Success)
                {
                    var propertyName = match.Value;
                    var property = last?.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (property == null)
                    {
                        return "ERROR;No property with name '" + propertyName + "'.";
                    }

                    last = property.GetValue(last);
                    if (last == null && match != matches.Last())
                    {
                        return "ERROR;Property '" + propertyName + "' is null.";
                    }
                }
            }

            // Success
            return last == null ? "OK" : $"OK;{last}";
        }
        catch (Exception ex)
        {
            return "ERROR;" + ex.Message;
        }

        // Quoted tokens lose their quotes and get backslash, quote, \r and \n escapes undone.
        // null, true and false become literals. A token containing a dot is parsed as an invariant
        // double, and anything else as an int, so "abc" throws.
        object? Convert(string x)
        {
            if (x.StartsWith("\""))
            {
                return x[1..^1].Replace("\\\\", "\\").Replace("\\\"", "\"").Replace("\\r", "\r").Replace("\\n", "\n");
            }

            if (x == "null") return null;
            if (x == "true") return true;
            if (x == "false") return false;
            if (x.Contains(".")) return double.Parse(x, CultureInfo.InvariantCulture);
            return int.Parse(x, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
    }

    private static readonly Regex StringPattern = new Regex(@"[""]([^\\""]|[\\].)*[""]");
        
    private static readonly Regex MethodPattern = new($@"(\w+)[(]({StringPattern}|\s+|[,]|[^,)]+)*[)]");
    private static readonly Regex PropertyPattern = new(@"\w+");

    /// <summary>
    /// The method alternative comes first, so a word followed by parentheses is read as a call
    /// rather than a bare property.
    /// </summary>
    private static readonly Regex RequestRegex = new($@"(?<Method>{MethodPattern})|(?<Property>{PropertyPattern})");
}
