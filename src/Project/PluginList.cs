/*
 * Holds the plugins of one project and keeps a reference back to that project through
 * serialization. The Serializator writes the project before the base list data. The Activator's
 * factory builds a list through the private constructor with the stored project and count null
 * placeholders. FillProperties then sets the project again after the base fill.
 */
using System;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.XML;

namespace BuildingDesign.Project
{
    public class PluginList : NotifyChangeList<Plugin.IPlugin>
    {
        #region Fields

        private Project _project;

        #endregion

        #region Constructors

        /// <summary>
        /// The public constructor requires a project, while the private one leaves it unset for the
        /// Activator.
        /// </summary>
        public PluginList(Project project)
            : base(false)
        {
            ValidationHelper.ValidateNonNullArgument(project, "project");
            _project = project;
        }

        private PluginList()
            : base(false)
        {
        }

        #endregion

        #region Properties

        public Project Project
        {
            get { return _project; }
        }

        #endregion

        #region Activator & Serializator

        public class Activator : NotifyChangeList<Plugin.IPlugin>.Activator
        {
            public Activator()
                : base((count, data) => { var result = new PluginList { _project = data.GetPropertyValue<Project>("Project", null) }; for (int i = 0; i < count; i++) { result.Add(null); } return result; },
                       (count, data) => new Plugin.IPlugin[count])
            {
            }
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                PluginList list = item as PluginList;
                list._project = (Project)data.GetPropertyValue("Project");
            }
        }
        public class Serializator : NotifyChangeList<Plugin.IPlugin>.Serializator
        {
            public override void Serialize(object item, ISerializationData data)
            {
                data.AddReferenceType((item as PluginList).Project, "Project");
                base.Serialize(item, data);
            }
        }

        #endregion
    }
}
