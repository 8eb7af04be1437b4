/*
 * Describes a plugin that is offered but not yet installed: an id, a name, descriptions and an
 * info path in several cultures, a brush, a version and the ids of plugins it needs. It passes
 * State.Available to the base, so the base constructor loads no configuration file. LoadVersion
 * returns the stored version, so Version reports what the caller gave rather than the assembly
 * version. Serialize writes each field under a name, and the nested Activator reads those names
 * back, building the object through the constructor and then setting the prerequisite list in a
 * second step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.XML;

using System.Windows.Media;

namespace BuildingDesign.Plugin
{
    public class AvailablePlugin : PluginBase
    {
        private Brush _brush;
        private String _id;
        private List<String> _prerequisities;

        private MultiCulture<String> _name;
        private MultiCulture<String> _description;
        private MultiCulture<String> _infoPath;
        private MultiCulture<string> _shortDescription;
        private Version _version;

        /// <summary>
        /// Id and Name must be non-empty. The other texts and the brush are stored as given, and
        /// prerequisite ids come in as trailing arguments.
        /// </summary>
        public AvailablePlugin(String id, MultiCulture<String> name, MultiCulture<String> description, MultiCulture<String> shortDescription, MultiCulture<String> infoPath,
            Brush brush, Version version=null, params String[] prerequisities)
            : base(State.Available)
        {
            ValidationHelper.ValidateNonNullOrEmptyArgument(id, "Id");
            ValidationHelper.ValidateNonNullOrEmptyArgument(name, "Name");
            // ToList copies the params array into a private list. An explicit null array makes
            // ToList throw ArgumentNullException.
            _prerequisities = prerequisities.ToList();

            _id = id;
            _name = name;
            _description = description;
            _shortDescription = shortDescription;
            _infoPath = infoPath;
            _brush = brush;

            if(version == null)
            {
                version = new Version(1, 0, 0, 0);
            }
            this._version = version;             
        }

        public override Brush Brush
        {
            get { return _brush; }
        }

        public override String Id
        {
            get { return _id; }
        }

        public override String Name
        {
            get { return _name.Current; }
        }

        public override String Description
        {
            get { return _description.CurrentOrDefault(); }
        }
        
        public override String ShortDescription
        {
            get { return _shortDescription.CurrentOrDefault(); }            
        }

        public override String InfoPath
        {
            get { return _infoPath.CurrentOrDefault(); }
        }

        public override IEnumerable<string> Prerequisities
        {
            get { return _prerequisities; }
        }

        public override void SetupReportItems(Project.Project project)
        {
        }

        #region XML Serialization

        /// <summary>
        /// Rebuilds an instance in two steps. CreateObject calls the constructor without
        /// prerequisites, so the list starts empty. Because CanFillProperties is true,
        /// FillProperties then replaces that list with the stored one.
        /// </summary>
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get { return true; }
            }
            public object CreateObject(IDeserializationData data)
            {
                return new AvailablePlugin((String)data.GetPropertyValue("Id"),
                                           (MultiCulture<String>)data.GetPropertyValue("Name"),
                                           (MultiCulture<String>)data.GetPropertyValue("Description"),
                                           (MultiCulture<String>)data.GetPropertyValue("ShortDescription"),
                                           (MultiCulture<String>)data.GetPropertyValue("InfoPath"),
                                           (Brush)data.GetPropertyValue("Brush"),
                                           (Version)data.GetPropertyValue("Version"));
            }
            public void FillProperties(IDeserializationData data, object item)
            {
                AvailablePlugin plugin = item as AvailablePlugin;

                plugin._prerequisities = (List<String>)data.GetPropertyValue("Prerequisities");
            }
        }

        /// <summary>
        /// The property names written here must match the ones the Activator reads. The base
        /// Serialize is not called, and Id is written here as a reference type rather than as a
        /// property.
        /// </summary>
        public override void Serialize(ISerializationData data)
        {
            data.AddReferenceType(this.Id, "Id");
            data.AddReferenceType(this._name, "Name");
            data.AddReferenceType(this._description, "Description");
            data.AddReferenceType(this._infoPath, "InfoPath");
            data.AddReferenceType(this._shortDescription, "ShortDescription");
            data.AddArray(this._prerequisities, "Prerequisities", false, SerializationType.Property);
            data.AddReferenceType(this.Brush, "Brush");
            data.AddReferenceType(this._version, "Version");
        }

        #endregion

        /// <summary>
        /// These hooks do nothing, so OnLoaded on this class only attaches the base event handlers
        /// and registers its import types.
        /// </summary>
        protected override void InitTemplates()
        {
        }

        protected override void InitMethods()
        {
        }

        protected override void InitProviders()
        {
        }

        protected override void DoOnLoaded()
        {
        }

        protected override void DoOnUnLoaded()
        {
        }

        protected override void InitProperties()
        {
        }

        protected override void FillCommandBindingGroups()
        {
        }

        protected override void InitPropertiesComparer()
        {
        }

        protected override void CallStaticConstructors()
        {
        }

        /// <summary>
        /// Returns the constructor's version, which the base Version property caches on first read.
        /// </summary>
        protected override Version LoadVersion()
        {
            return this._version;
        }
    }
}
