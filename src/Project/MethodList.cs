/*
 * Keeps an ordered list of Method items that also carries a reference to its owning Project, and
 * extends the base list's deserialization and serialization to carry that reference. Serializator
 * writes the project as a reference entry named "Project" before the base list content. Activator
 * reads the same name back, both when constructing the list and again in FillProperties.
 */
using System;
using AstraSW.Common.Collections;
using AstraSW.Common.Events;
using AstraSW.Common;
using AstraSW.Common.XML;

namespace BuildingDesign.Project
{
    public class MethodList : NotifyChangeList<Method>
    {
        private Project _project;

        public MethodList(Project project)
            : base(false)
        {

            ValidationHelper.ValidateNonNullArgument(project, "project");

            _project = project;
        }

        /// <summary>
        /// Used only by the nested Activator, which sets _project directly and so skips the null
        /// check.
        /// </summary>
        private MethodList()
            : base(false)
        {
        }

        public Project Project
        {
            get
            {
                return _project;
            }
        }

        public class Activator : NotifyChangeList<Method>.Activator
        {
            public Activator()
                : base((int count, IDeserializationData data) => 
                {
                    var list = new MethodList { _project = data.GetPropertyValue<Project>("Project", (Project)null) };

                    for (var i = 0; i < count; i++)
                    {
                        // Each slot starts as null, so for count 3 the list is [null, null, null]
                        // and already has the deserialized length before items are filled.
                        list.Add(null);
                    }

                    return list;
                }, 
                (int count, IDeserializationData data) =>
                {
                    return new Method[count];
                })
            {
                
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                var list = item as MethodList;
                list._project = (Project)data.GetPropertyValue("Project");
            }
        }

        public class Serializator : NotifyChangeList<Method>.Serializator
        {
            public override void Serialize(object item, ISerializationData data)
            {
                data.AddReferenceType<Project>((item as MethodList).Project, "Project");

                base.Serialize(item, data);
            }
        }
    }
}
