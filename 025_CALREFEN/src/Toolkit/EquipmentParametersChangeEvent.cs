namespace CALREFEN.Toolkit
{
	using CALREFEN.Driver;

	/// <summary>
	/// Called by the event pump when an current equipment parameters changes.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="args">The args.</param>
	public delegate void EquipmentParametersChangeEvent( object sender, EquipmentParametersChangeEventArgs args);
}
