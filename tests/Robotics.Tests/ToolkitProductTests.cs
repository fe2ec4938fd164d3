using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using CALREFEN;
using CALREFEN.Common.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;
using Xunit;

namespace Robotics.Tests
{
	public class ToolkitProductTests
	{
		/// <summary>
		/// The product serializer takes the product part types from the framework's reflection cache
		/// once, at its first use in any test, so the framework starts before the tests run.
		/// Many tests block a pool thread while they wait, so enough pool threads are kept ready
		/// that the continuations they wait for are not starved on a small, busy machine.
		/// </summary>
		[ModuleInitializer]
		internal static void StartFramework()
		{
			System.Threading.ThreadPool.SetMinThreads(64, 64);
			Framework.Initialize();
		}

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

		/// <summary>
		/// The model files of every history entry are written and read back, each to its
		/// own entry.
		/// </summary>
		[Fact]
		public void ProductFile_KeepsTheModelFilesOfEveryHistoryEntry()
		{
			var directory = Path.Combine(Path.GetTempPath(), "ToolkitProductTests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
			try
			{
				var product = new ProductDefinition();
				foreach (var model in new[] { "old model", "new model" })
				{
					var calculation = new CalculationDescription();
					calculation.Options.Add(new Property("ModelFile", new NamedByteDataCollection { new NamedByteData("model.bin", Encoding.ASCII.GetBytes(model)) }));
					var container = new ProductContainer();
					container.ProductParts.Add(new ProductCalculationSetting(new[] { calculation }));
					product.AddProduct(container);
				}

				var path = Path.Combine(directory, "product.opdx");
				ProductDefinition.Save(product, path);
				var loaded = ProductDefinition.Load(path);

				var models = loaded.History.SelectMany(x => x.ProductParts).OfType<ProductCalculationSetting>().SelectMany(x => x.CalculationDescriptions)
					.Select(x => Encoding.ASCII.GetString(((NamedByteDataCollection)x.Options["ModelFile"].Value).Single().GetData()));
				Assert.Equal(new[] { "old model", "new model" }, models);
			}
			finally
			{
				Directory.Delete(directory, true);
			}
		}

		/// <summary>
		/// A cloned view item keeps the title and the trend filter the user set.
		/// </summary>
		[Fact]
		public void ViewItemClone_KeepsTheTitleAndTheFilter()
		{
			var item = new ViewItemSetting
			{
				Title = "Thickness left",
				Settings = new BarCrossSectionViewItemSettings { Filter = new TrendFilter(TrendFilterMode.PointTag, null, new[] { "left" }) }
			};

			var clone = item.Clone();

			Assert.Equal("Thickness left", clone.Title);
			Assert.Equal(new[] { "left" }, ((BarCrossSectionViewItemSettings)clone.Settings).Filter.PointTags);
		}

		/// <summary>
		/// Equal trend filters with arrays of their own are found in a hash set.
		/// </summary>
		[Fact]
		public void TrendFilter_EqualFiltersAreFoundInAHashSet()
		{
			var filters = new HashSet<TrendFilter> { new TrendFilter(TrendFilterMode.PointIndex, new[] { 2, 3 }, null) };

			Assert.Contains(new TrendFilter(TrendFilterMode.PointIndex, new[] { 2, 3 }, null), filters);
		}
	}
}
