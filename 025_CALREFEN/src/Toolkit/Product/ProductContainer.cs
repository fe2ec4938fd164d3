using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Utility;

namespace CALREFEN.Toolkit.Product
{
	/// <summary>
	///     Container holding all parts of a product
	/// </summary>
	[XmlRoot("ProductContainer")]
	[DataContract(Name = "ProductContainer")]
	public class ProductContainer : IProduct
    {
        #region Constructor

        /// <summary>
        ///     <see cref="ProductContainer" />-Constructor
        /// </summary>
        public ProductContainer()
		{
			// Starts empty so the part accessors can search and add without null checks.
			// DataContractSerializer bypasses this constructor, so nothing here runs for
			// data-contract deserialization.
			ProductParts = new List<ProductPart>();
			// Set only at construction; adding or replacing parts in this class never updates
			// LastChanged.
			LastChanged = CalrefenDateTime.Now;
			Author = string.Empty;
		}

		#endregion

		#region Public Properties

		/// <summary>
		///     Gets or sets the author of this product
		/// </summary>
		[XmlAttribute("Author")]
		[DataMember(Name = "Author")]
		public string Author { get; set; }

		/// <summary>
		///     Gets the last changed date
		/// </summary>
		[XmlAttribute("LastChanged")]
		[DataMember(Name = "LastChanged")]
		public DateTime LastChanged { get; set; }

		/// <summary>
		///     Gets or sets the list of product parts
		/// </summary>
		[XmlArray("ProductParts")]
		[XmlArrayItem("ProductPart")]
		[DataMember(Name = "ProductParts")]
		public List<ProductPart> ProductParts { get; set; }

		#endregion

		#region Product Parts

		/// <summary>
		///     Adds a certain product part to the product. Do not use this method directly because
		///     it does not care about multiple instances of the same part type. Use
		///     <see cref="UpdateProductPart{TType}" /> instead
		/// </summary>
		/// <param name="part">The product part to add</param>
		public void AddProductPart(ProductPart part)
		{
			// Appends without checking for an existing part of the same type. A second one makes
			// the SingleOrDefault calls in GetOrCreateProductPart and UpdateProductPart throw
			// InvalidOperationException.
			ProductParts.Add(part);
		}

		/// <summary>
		///     Gets or sets the general settings model
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public ProductGeneralSetting GeneralSetting
		{
			// Reading any of these part properties can add a part to ProductParts, so a getter may
			// change what gets serialized.
			get { return GetOrCreateProductPart<ProductGeneralSetting>(); }
			set { UpdateProductPart(value); }
		}

		/// <summary>
		///     Gets or sets the channels settings model
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public ProductChannelsSetting ChannelsSetting
		{
			get { return GetOrCreateProductPart<ProductChannelsSetting>(); }
			set { UpdateProductPart(value); }
		}

		/// <summary>
		///     Gets or sets the pattern settings model
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public ProductPatternSetting PatternSetting
		{
			get { return GetOrCreateProductPart<ProductPatternSetting>(); }
			set { UpdateProductPart(value); }
		}

		/// <summary>
		///     Gets or sets the calculation of results settings model
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public ProductCalculationSetting CalculationSetting
		{
			get { return GetOrCreateProductPart<ProductCalculationSetting>(); }
			set { UpdateProductPart(value); }
		}

		/// <summary>
		///     Gets or sets the evaluation settings model
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public ProductEvaluationSetting EvaluationSetting
		{
			get { return GetOrCreateProductPart<ProductEvaluationSetting>(); }
			set { UpdateProductPart(value); }
		}

		/// <summary>
		///     Gets or sets the view settings model
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public ProductViewSetting ViewSetting
		{
			get { return GetOrCreateProductPart<ProductViewSetting>(); }
			set { UpdateProductPart(value); }
		}

		/// <summary>
		///     Gets or sets the snapshot settings model
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public ProductSnapshotsSetting SnapshotsSetting
		{
			get { return GetOrCreateProductPart<ProductSnapshotsSetting>(); }
			set { UpdateProductPart(value); }
		}

		/// <summary>
		///     Gets the product part of the given type. Creates one if none exists.
		/// </summary>
		/// <typeparam name="TType">Type of the part</typeparam>
		/// <returns>Returns the part</returns>
		public TType GetOrCreateProductPart<TType>() where TType : ProductPart, new()
		{
			// SingleOrDefault throws if two parts match. OfType also matches subclasses of TType,
			// while UpdateProductPart compares exact runtime types, so the two methods can see
			// different parts.
			var part = ProductParts.OfType<TType>().SingleOrDefault();
			if (part == null)
			{
				// Creates the missing part on first access and stores it, so later calls return
				// this same instance.
				part = new TType();
				ProductParts.Add(part);
			}
			return part;
		}

		/// <summary>
		///     Updates the given product part
		/// </summary>
		/// <typeparam name="TType">Type of the product part</typeparam>
		/// <param name="part">The product part replacing the current one of the same type</param>
		public void UpdateProductPart<TType>(TType part) where TType : ProductPart
		{
			// Only a part whose runtime type is exactly TType is replaced. The generic argument is
			// inferred from the static type of the argument, so passing a derived part through a
			// base-typed variable matches the base type instead.
			var currentPart = ProductParts.SingleOrDefault(x => typeof(TType) == x.GetType()) as TType;
			// This is reference comparison, so assigning the instance already stored leaves the
			// list and its order unchanged.
			if (currentPart == part)
			{
                // No need to update, the part is the same as the one internally stored
				return;
			}
			// The old part is removed before the new one is appended. The replaced type therefore
			// moves to the end of ProductParts, and only one part of that type remains.
			if (currentPart != null)
			{
                // Remove old part
				ProductParts.Remove(currentPart);
			}
            // Add the new one
			AddProductPart(part);
		}
		
		#endregion
	}
}
