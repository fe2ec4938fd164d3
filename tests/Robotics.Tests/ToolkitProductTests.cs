using System;
using System.IO;
using CALREFEN.Toolkit.Product;
using Xunit;

namespace Robotics.Tests
{
	public class ToolkitProductTests
	{
		/// <summary>
		/// The product file job of the XML product repository (internal; its public provider needs
		/// the application controller): save a product, read its description and load it back.
		/// </summary>
		[Fact]
		public void ProductFile_SavesAProductAndLoadsItBack()
		{
			var directory = Path.Combine(Path.GetTempPath(), "ToolkitProductTests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
			try
			{
				var product = new ProductDefinition();
				product.Description.Name = "Foil 40 um";
				product.AddProduct(new ProductContainer { Author = "line 2" });

				var path = Path.Combine(directory, product.Description.ProductID.ToString("N") + ".opdx");
				ProductDefinition.Save(product, path);

				ProductDescription description;
				using (var stream = File.OpenRead(path))
				{
					description = ProductDefinition.ReadDescription(stream);
				}
				Assert.Equal(product.Description.ProductID, description.ProductID);
				Assert.Equal("Foil 40 um", description.Name);

				var loaded = ProductDefinition.Load(path);
				Assert.Equal(product.Description.ProductID, loaded.Description.ProductID);
				Assert.Equal("line 2", ((ProductDefinition)loaded).Current.Author);
			}
			finally
			{
				Directory.Delete(directory, true);
			}
		}
	}
}
