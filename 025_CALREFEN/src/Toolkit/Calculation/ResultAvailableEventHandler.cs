namespace CALREFEN.Toolkit.Calculation
{
	using CALREFEN.Math.Calculation;

	/// <summary>
	/// Same name as CALREFEN.Toolkit.ResultAvailableEventHandler, but this one passes a
	/// ResultCollection. Code in this namespace picks this one, so take care when moving types
	/// between namespaces.
	/// </summary>
	public delegate void ResultAvailableEventHandler(object sender, ResultCollection results);
}
