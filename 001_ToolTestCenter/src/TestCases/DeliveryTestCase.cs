/*
 * Copies a test case into a new DeliveryTestCase that carries only Id, Header, Category,
 * ErrorMessage and TimeStamp; every other property keeps its default.
 */
namespace Tool.TestCenter.TestCases;

public class DeliveryTestCase : TestCase
{
   public override TestCase Clone() => new DeliveryTestCase()
                                       {
                                          Id = Id,
                                          Header = Header,
                                          Category = Category,
                                          ErrorMessage = ErrorMessage,
                                          TimeStamp = TimeStamp
                                       };
}
