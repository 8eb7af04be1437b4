using System;
using System.Collections.Generic;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;
using AstraSW.Products;
using AstraSW.Products.Builder;
using AstraSW.Products.Collections;
using AstraSW.Products.Properties;
using BuildingDesign.Properties;
using BuildingDesign.Room.Wizard;

namespace BuildingDesign.Room
{
    /// <summary>
    ///   Room item in Project Catalog.
    ///   
    ///   <para>
    ///   Belongs to <see cref = "T:BuildingDesign.Room.RoomTypesCatalog" />.
    ///   </para>
    /// </summary>
    public class RoomType : DynamicProperties, INameDescription, ISerializable, IId< String>
    {
        #region Static fields and constructor

        /// <summary>
        ///   Id's Property
        /// </summary>
        public static readonly IProperty IdProperty;

        /// <summary>
        ///   Name's Property
        /// </summary>
        public static readonly IProperty NameProperty;

        /// <summary>
        ///   Description's Property
        /// </summary>
        public static readonly IProperty DescriptionProperty;

        /// <summary>
        ///   Memo's Property
        /// </summary>
        public static readonly IProperty MemoProperty;

        /// <summary>
        /// All four catalog properties are read-only in the property grid and use default editors
        /// in the General group.
        /// </summary>
        static RoomType()
        {
            #region Properties

            // Id and Name use the common ResourceValue caption; Memo, below, uses the Products
            // ResourceValue type.
            IdProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOfReadOnly< RoomType >(
                "Id", new ResourceValue< String>( "Id" ), null );
            Metadata.Group[IdProperty.Metadata] = AstraSW.Common.Properties.Resources.Group_General;
            Metadata.IsReadOnly[IdProperty.Metadata] = true;
            Metadata.UseCustomControl[IdProperty.Metadata] = false;

            NameProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOfReadOnly< RoomType >(
                "Name", new AstraSW.Common.Collections.ResourceValue< String>( "Name" ), null );
            Metadata.Group[NameProperty.Metadata] = AstraSW.Common.Properties.Resources.Group_General;
            Metadata.IsReadOnly[NameProperty.Metadata] = true;
            Metadata.UseCustomControl[NameProperty.Metadata] = false;

            DescriptionProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOfReadOnly< RoomType >(
                "Description", new AstraSW.Common.Collections.ResourceValue< String>( "Description" ), null );
            Metadata.Group[DescriptionProperty.Metadata] = AstraSW.Common.Properties.Resources.Group_General;
            Metadata.IsReadOnly[DescriptionProperty.Metadata] = true;
            Metadata.UseCustomControl[DescriptionProperty.Metadata] = false;

            MemoProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOfReadOnly< RoomType >(
                "Memo", new AstraSW.Products.ResourceValue< String>( "Memo" ), null );
            Metadata.Group[MemoProperty.Metadata] = AstraSW.Common.Properties.Resources.Group_General;
            Metadata.IsReadOnly[MemoProperty.Metadata] = true;
            Metadata.UseCustomControl[MemoProperty.Metadata] = false;
            #endregion
        } 
        #endregion

        #region Instance fields

        private String _id;
        private String _name;
        private String _description;
        private String _memo;
        #endregion

        #region Instance properties

        /// <summary>
        ///   Unique identification among all instances from <see cref = "IProductCatalog" />
        /// </summary>
        public String Id
        {
            get { return _id; }
            set
            {
                // The comparison is by string value, so assigning an equal string raises no
                // change.
                SetValue(
                    "Id",
                    predicate: value != _id,
                    newValue: value,
                    oldValue: _id,
                    setter: () => _id = value );
            }
        }

        /// <summary>
        ///   Capital name.
        /// </summary>
        public String Name
        {
            get { return _name; }
            set
            {
                SetValue(
                    "Name",
                    predicate: value != _name,
                    newValue: value,
                    oldValue: _name,
                    setter: () => _name = value );
            }
        }

        /// <summary>
        ///   Short comment.
        /// </summary>
        public String Description
        {
            get { return _description; }
            set
            {
                SetValue(
                    "Description",
                    predicate: value != _description,
                    newValue: value,
                    oldValue: _description,
                    setter: () => _description = value );
            }
        }

        /// <summary>
        ///   Full comment.
        /// </summary>
        public String Memo
        {
            get { return _memo; }
            set
            {
                SetValue(
                    "Memo",
                    predicate: value != _memo,
                    newValue: value,
                    oldValue: _memo,
                    setter: () => _memo = value
                    );

            }
        }

        /// <summary>
        ///   Gets enumerable of <see cref = "IProperty" /> defining this object.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return IdProperty;
                yield return NameProperty;
                yield return DescriptionProperty;
                yield return MemoProperty;
            }
        }
        #endregion

        #region Instance methods 
        /// <summary>
        ///   Takes a instance of <see cref = "ISerializationData" /> and fills it with information to
        ///   serialize object.
        /// </summary>
        /// <param name = "data">The serialization data.</param>
        public override void Serialize( ISerializationData data )
        {
            // The keys written here must match the keys read in Activator.FillProperties, or the
            // values are lost on reload.
            data.AddReferenceType(Id, "Id");
            data.AddReferenceType( Name, "Name" );
            data.AddReferenceType( Description, "Description" );
            data.AddReferenceType(Memo, "Memo");
        }

        /// <summary>
        ///                     Returns a boolean value indicating whether this instance and other instance
        ///                     of Id type are equal.
        ///                 </summary>
        /// <remarks>
        ///   if returned boolean value is true, this instance can be replaced with the another one.
        /// </remarks>
        /// <param name = "other">
        ///   <see cref="T:System.Object" />.
        /// </param>
        /// <returns>
        ///   <c>true</c> if the current object is equal to the <paramref name = "other" /> parameter;
        ///   otherwise, <c>false</c>; never throws an exception.
        /// </returns>
        public bool Equals( IId< string > other )
        {
            // Compares by ordinal Id only, so two entries with the same Id count as equal and can
            // replace each other. Two null Ids are also equal.
            return !other.IsNull() && String.Equals( other.Id, Id );
        }
        #endregion

        #region Instance methods 
        #region Nested declarations 
        public class Activator : DynamicProperties.Activator
        {
            public override object CreateObject( IDeserializationData data )
            {
                return new RoomType();
            }

            /// <summary>
            /// Writes the backing fields directly, so loading raises no change notifications. Any
            /// key missing from the data leaves that field null.
            /// </summary>
            public override void FillProperties( IDeserializationData data, object item )
            {
                base.FillProperties( data, item );
                var result = item as RoomType;
                result._id = data.GetPropertyValue< string >( "Id", null );
                result._name = data.GetPropertyValue< string >( "Name", null );
                result._description = data.GetPropertyValue< string >( "Description", null );
                result._memo = data.GetPropertyValue< string >( "Memo", null );
            }
        } 
        #endregion
        #endregion

    }
}
