/*
 * Adds and removes Windows Firewall rules by running the netsh tool with advfirewall firewall
 * arguments. The arguments are built from a rule name, a program path or local port, and enum
 * options. The Allow helpers create an inbound and then an outbound allow rule under the same name
 * for any profile, while each Add method builds one rule. Every add and the delete go through
 * ExecuteAndFail, which throws when netsh exits with a nonzero code. DeleteRule first probes with
 * Execute and silently returns if the rule cannot be shown.
 */
namespace CALREFEN.Toolkit.Security
{
    using System;
    using System.ComponentModel;
    using CALREFEN.Common.Extensions;
    using CALREFEN.Common.Utility;

    public static class FirewallUtility
    {
        /// <summary>
        /// Passed to ProcessStart.Execute as the run time limit for each netsh call.
        /// </summary>
        private const int ExecutionTimeout = 1000;

        private const string NetshProgramName = "netsh";

        /// <summary>
        /// Adds a program rule in both directions for any protocol and profile. If the inbound add
        /// throws, no outbound rule is attempted; if the outbound add throws, the inbound rule
        /// stays.
        /// </summary>
        public static void AllowProgram(string ruleName, string programPath)
        {
            FirewallUtility.AddProgramRule(
                ruleName,
                programPath,
                FirewallUtility.FirewallDirection.In,
                FirewallUtility.FirewallAction.Allow,
                FirewallUtility.FirewallProtocol.Any,
                FirewallUtility.FirewallProfile.Any);

            FirewallUtility.AddProgramRule(
                ruleName,
                programPath,
                FirewallUtility.FirewallDirection.Out,
                FirewallUtility.FirewallAction.Allow,
                FirewallUtility.FirewallProtocol.Any,
                FirewallUtility.FirewallProfile.Any);
        }

        public static void AddProgramRule(
            string ruleName,
            string programPath,
            FirewallUtility.FirewallDirection direction,
            FirewallUtility.FirewallAction action,
            FirewallUtility.FirewallProtocol protocol,
            FirewallUtility.FirewallProfile profile)
        {
            // Each value is wrapped in double quotes. The enum values are written through
            // ToDescription, and the members carry Description strings such as "in" or "tcp". For
            // example, direction In, action Allow, protocol Any and profile Any give dir="in"
            // protocol="any" action="allow" profile="any".
            string parameters = "advfirewall firewall add rule name=\"" + Sanitize(ruleName)
                                + "\" program=\"" + Sanitize(programPath)
                                + "\" dir=\"" + direction.ToDescription()
                                + "\" protocol=\"" + protocol.ToDescription()
                                + "\" action=\"" + action.ToDescription()
                                + "\" profile=\"" + profile.ToDescription()
                                + "\"";
            ExecuteAndFail(NetshProgramName, parameters);
        }

        /// <summary>
        /// Opens the local port in both directions for any program, with the same in-then-out order
        /// as AllowProgram.
        /// </summary>
        public static void AllowPort(string ruleName, int port, FirewallUtility.FirewallProtocol protocol)
        {
            FirewallUtility.AddPortRule(
                ruleName,
                port,
                FirewallUtility.FirewallDirection.In,
                FirewallUtility.FirewallAction.Allow,
                protocol,
                FirewallUtility.FirewallProfile.Any);
            FirewallUtility.AddPortRule(
                ruleName,
                port,
                FirewallUtility.FirewallDirection.Out,
                FirewallUtility.FirewallAction.Allow,
                protocol,
                FirewallUtility.FirewallProfile.Any);
        }

        /// <summary>
        /// Like the port-only overload, but a program condition is added to both rules.
        /// </summary>
        public static void AllowPort(string ruleName, string programPath, int port, FirewallUtility.FirewallProtocol protocol)
        {
            FirewallUtility.AddPortRule(
                ruleName,
                programPath,
                port,
                FirewallUtility.FirewallDirection.In,
                FirewallUtility.FirewallAction.Allow,
                protocol,
                FirewallUtility.FirewallProfile.Any);
            FirewallUtility.AddPortRule(
                ruleName,
                programPath,
                port,
                FirewallUtility.FirewallDirection.Out,
                FirewallUtility.FirewallAction.Allow,
                protocol,
                FirewallUtility.FirewallProfile.Any);
        }

        public static void AddPortRule(
            string ruleName,
            int port,
            FirewallUtility.FirewallDirection direction,
            FirewallUtility.FirewallAction action,
            FirewallUtility.FirewallProtocol protocol,
            FirewallUtility.FirewallProfile profile)
        {
            // The port goes in unchecked, with no range test here, so a value netsh rejects fails
            // there and surfaces as the thrown exception.
            string parameters = string.Format(
                "advfirewall firewall add rule name=\"{0}\" localport=\"{1}\" dir=\"{2}\" protocol=\"{3}\" action=\"{4}\" profile=\"{5}\"",
                Sanitize(ruleName),
                port,
                direction.ToDescription(),
                protocol.ToDescription(),
                action.ToDescription(),
                profile.ToDescription());
            ExecuteAndFail(NetshProgramName, parameters);
        }

        public static void AddPortRule(
            string ruleName,
            string programPath,
            int port,
            FirewallUtility.FirewallDirection direction,
            FirewallUtility.FirewallAction action,
            FirewallUtility.FirewallProtocol protocol,
            FirewallUtility.FirewallProfile profile)
        {
            string parameters = string.Format(
                "advfirewall firewall add rule name=\"{0}\" program=\"{1}\" localport=\"{2}\" dir=\"{3}\" protocol=\"{4}\" action=\"{5}\" profile=\"{6}\"",
                Sanitize(ruleName),
                Sanitize(programPath),
                port,
                direction.ToDescription(),
                protocol.ToDescription(),
                action.ToDescription(),
                profile.ToDescription());
            ExecuteAndFail(NetshProgramName, parameters);
        }

        public static void DeleteRule(string ruleName)
        {
            // A nonzero exit from show rule is taken to mean no such rule exists, so deleting a
            // missing rule is not an error.
            string parameters = "advfirewall firewall show rule name=\"" + Sanitize(ruleName) + "\"";
            if (Execute(NetshProgramName, parameters) != 0)
            {
                return;
            }

            // netsh removes every rule with this name, so the inbound and outbound pair from an
            // Allow helper goes together.
            string element = "advfirewall firewall delete rule name=\"" + Sanitize(ruleName) + "\"";
            ExecuteAndFail(NetshProgramName, element);
        }

        /// <summary>
        /// Strips double quotes so the value cannot close its quoted argument early; for example,
        /// a"b becomes ab. Null stays null and is then written as an empty value.
        /// </summary>
        private static string Sanitize(string value)
        {
            return value?.Replace("\"", string.Empty);
        }

        private static int Execute(string command, string argument)
        {
            // Only the exit code is used; both text outputs are discarded.
            return ProcessStart.Execute(command, argument, ExecutionTimeout, out string _, out string _);
        }

        private static void ExecuteAndFail(string command, string argument)
        {
            // Any nonzero exit code throws a plain Exception whose message is the error text
            // returned by ProcessStart.Execute.
            if (ProcessStart.Execute(command, argument, ExecutionTimeout, out string error, out string _) != 0)
            {
                throw new Exception(error);
            }
        }

        public enum FirewallAction
        {
            [Description("allow")]
            Allow,

            [Description("block")]
            Block,

            [Description("bypass")]
            Bypass
        }

        public enum FirewallDirection
        {
            [Description("in")]
            In,

            [Description("out")]
            Out
        }

        public enum FirewallProfile
        {
            [Description("any")]
            Any,

            [Description("public")]
            Public,

            [Description("private")]
            Private,

            [Description("domain")]
            Domain
        }

        public enum FirewallProtocol
        {
            [Description("any")]
            Any,

            [Description("tcp")]
            Tcp,

            [Description("udp")]
            Udp
        }
    }
}
