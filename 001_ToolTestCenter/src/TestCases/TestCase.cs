/*
 * Holds one checked item of a test run: its id, category, header, time stamp, error text, pass
 * flag, info text, and nominal and actual values with their formatted forms and comparison
 * operator.
 */
using CALREFEN.Common;

namespace Tool.TestCenter.TestCases;

public class TestCase : ICloneable<TestCase>
{
   public Guid Id { get; set; }

   public string? Category { get; set; }

   public string Header { get; set; } = null!;

   public DateTime TimeStamp { get; set; }

   public string? ErrorMessage { get; set; } = null!;

   public bool SuccessfullyChecked { get; set; }

   public string? Info { get; set; }

   /// <summary>
   /// The base copy is built as a DeliveryTestCase with five properties; the explicit
   /// ICloneable.Clone below forwards here, so both clone paths return the same kind of object.
   /// </summary>
   public virtual TestCase Clone() => new DeliveryTestCase()
   {
      Id = Id,
      Header = Header,
      Category = Category,
      ErrorMessage = ErrorMessage,
      TimeStamp = TimeStamp
   };

   object ICloneable.Clone() => Clone();

   public double Nominal { get; set; }

   public string? FormattedNominal { get; set; }

   public double Actual { get; set; }

   public string? FormattedActual { get; set; }

   public string? ComparisonOperator { get; set; }
}
