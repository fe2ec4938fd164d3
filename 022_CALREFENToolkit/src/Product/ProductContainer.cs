/*
 * Stores a product as a list of typed parts plus an author and a last-change time, and serializes
 * that list to XML or a data contract. The typed setting properties are not serialized themselves.
 * Reading one returns its part from the list, adding a default part first if none is there.
 * Writing one replaces the stored part of that exact type. The list is therefore the only stored
 * state, and each part type is expected at most once.
 */
namespace CALREFEN.Toolkit.Product
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Runtime.Serialization;
   using System.Xml.Serialization;

   using CALREFEN.Common;
   using CALREFEN.Common.Utility;

   [XmlRoot("ProductContainer")]
   [DataContract(Name = "ProductContainer")]
   public class ProductContainer : IProduct
   {
      #region Constructors and Destructors

      public ProductContainer()
      {
         // The list starts empty; the typed parts appear the first time a setting property is
         // read.
         this.ProductParts = new List<ProductPart>();

         this.LastChanged = CalrefenDateTime.Now;
         this.Author = string.Empty;
      }

      #endregion

      #region Public Properties

      [XmlAttribute("Author")]
      [DataMember(Name = "Author")]
      public string Author { get; set; }

      [XmlAttribute("LastChanged")]
      [DataMember(Name = "LastChanged")]
      public DateTime LastChanged { get; set; }

      [DataMember]
      public ProductChangeLog ChangeLog { get; set; }

      [XmlArray("ProductParts")]
      [XmlArrayItem("ProductPart")]
      [DataMember(Name = "ProductParts")]
      public List<ProductPart> ProductParts { get; set; }

      #endregion

      #region Public Methods and Operators

      public void AddProductPart(ProductPart part)
      {
         this.ProductParts.Add(part);
      }

      #endregion

      [XmlIgnore]
      [IgnoreDataMember]
      public ProductGeneralSetting GeneralSetting
      {
         get => this.GetOrCreateProductPart<ProductGeneralSetting>();
         set => this.UpdateProductPart(value);
      }

      [XmlIgnore]
      [IgnoreDataMember]
      public ProductChannelsSetting ChannelsSetting
      {
         get => this.GetOrCreateProductPart<ProductChannelsSetting>();
         set => this.UpdateProductPart(value);
      }

      [XmlIgnore]
      [IgnoreDataMember]
      public ProductPatternSetting PatternSetting
      {
         get => this.GetOrCreateProductPart<ProductPatternSetting>();
         set => this.UpdateProductPart(value);
      }

      [XmlIgnore]
      [IgnoreDataMember]
      public ProductCalculationSetting CalculationSetting
      {
         get => this.GetOrCreateProductPart<ProductCalculationSetting>();
         set => this.UpdateProductPart(value);
      }

      [XmlIgnore]
      [IgnoreDataMember]
      public ProductEvaluationSetting EvaluationSetting
      {
         get => this.GetOrCreateProductPart<ProductEvaluationSetting>();
         set => this.UpdateProductPart(value);
      }

      [XmlIgnore]
      [IgnoreDataMember]
      public ProductViewSetting ViewSetting
      {
         get => this.GetOrCreateProductPart<ProductViewSetting>();
         set => this.UpdateProductPart(value);
      }

      [XmlIgnore]
      [IgnoreDataMember]
      public ProductSnapshotsSetting SnapshotsSetting
      {
         get => this.GetOrCreateProductPart<ProductSnapshotsSetting>();
         set => this.UpdateProductPart(value);
      }

      public TType GetOrCreateProductPart<TType>() where TType : ProductPart, new()
      {
         // OfType also matches subclasses of TType, and SingleOrDefault throws
         // InvalidOperationException if two matching parts are present.
         var retval = this.ProductParts.OfType<TType>().SingleOrDefault();
         if (retval == null)
         {
            // A getter can therefore change the list: reading GeneralSetting on a new container
            // adds a default ProductGeneralSetting, so ProductParts.Count goes from 0 to 1.
            retval = new TType();
            this.ProductParts.Add(retval);
         }
         return retval;
      }

      public void UpdateProductPart<TType>(TType part) where TType : ProductPart
      {
         // This matches the exact runtime type, unlike the OfType lookup, so a stored subclass of
         // TType is not replaced here.
         var replacementTarget = this.ProductParts.SingleOrDefault(x => typeof(TType) == x.GetType()) as TType;
         // The comparison is by reference, so assigning the part already stored leaves the list
         // unchanged.
         if (replacementTarget == part)
         {
            return;
         }

         if (replacementTarget != null)
         {
            this.ProductParts.Remove(replacementTarget);
         }
         // The new part goes to the end of the list, not into the removed part's position.
         this.AddProductPart(part);
      }
   }
}
