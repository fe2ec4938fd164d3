/*
 * Exception for protocol check failures; catching TestRunnerException also catches it.
 */
namespace Tool.TestCenter.Tests.ProtocolCheck
{
    public class ProtocolCheckException : TestRunnerException
    {
        public ProtocolCheckException(string message) : base(message)
        {
            
        }
    }
}
