/*
 * Extends an application version record with a plugin id, a differential flag and a target
 * BuildingDesign version number, and round-trips them through the serialization framework.
 * Serialize writes the base fields and then the three extra values by property name. The nested
 * Activator reads the same names back and calls the constructor, so the names written and read
 * must stay in step.
 */
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.XML;
using BuildingDesign;
using System;
using System.Collections.Generic;

namespace BuildingDesign.Plugin
{
    public class PluginVersion : ApplicationVersion
    {
        /// <summary>
        /// When omitted, isDifferential defaults to false and buildingDesignVersion to -1.
        /// </summary>
        public PluginVersion(string pluginId, Version version, IEnumerable<IMultiCulture<string>> changes, DateTime dateOfPublication, bool isDifferential = false, int buildingDesignVersion = -1) : base(version, changes, dateOfPublication)
        {
            _pluginId = pluginId;
            _isDifferential = isDifferential;
            _buildingDesignVersion = buildingDesignVersion;
        }

        private string _pluginId;
        public string PluginId
        {
            get { return _pluginId; }
        }

        private bool _isDifferential;
        public bool IsDifferential
        {
            get { return _isDifferential; }
        }

        private int _buildingDesignVersion;
        public int BuildingDesignVersion
        {
            get { return _buildingDesignVersion; }
        }


        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            data.AddValueType(IsDifferential, nameof(IsDifferential));
            data.AddValueType(BuildingDesignVersion, nameof(BuildingDesignVersion));
            data.AddReferenceType(PluginId, nameof(PluginId));
        }

        /// <summary>
        /// Hides the base Activator, so deserialization can build a PluginVersion with its plugin
        /// fields. The bool and int casts unbox, so a null value under either name throws.
        /// </summary>
        public new class Activator : ApplicationVersion.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new PluginVersion((string)data.GetPropertyValue(nameof(PluginId)),
                                        (Version)data.GetPropertyValue(nameof(AstraSW.Common.ApplicationVersion.Version)),
                                        (IEnumerable<IMultiCulture<string>>)data.GetPropertyValue(nameof(AstraSW.Common.ApplicationVersion.Changes)),
                                        (DateTime)data.GetPropertyValue(nameof(AstraSW.Common.ApplicationVersion.DateTime)),
                                        (bool)data.GetPropertyValue(nameof(IsDifferential)),
                                        (int)data.GetPropertyValue(nameof(BuildingDesignVersion)));
            }
        }
    }
}
