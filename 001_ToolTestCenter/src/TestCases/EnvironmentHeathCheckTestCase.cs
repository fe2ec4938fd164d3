/*
 * Copies a test case into a new EnvironmentHeathCheckTestCase with Id, Header, Category,
 * ErrorMessage, TimeStamp and SuccessfullyChecked, while Info and the nominal and actual values
 * keep their defaults in the copy.
 */
namespace Tool.TestCenter.TestCases;

public class EnvironmentHeathCheckTestCase : TestCase
{
   public override TestCase Clone() => new EnvironmentHeathCheckTestCase()
                                       {
                                          Id = Id,
                                          Header = Header,
                                          Category = Category,
                                          ErrorMessage = ErrorMessage,
                                          TimeStamp = TimeStamp,
                                          SuccessfullyChecked = SuccessfullyChecked
                                       };
}
