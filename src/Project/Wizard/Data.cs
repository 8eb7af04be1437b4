/*
 * Wizard data that holds a project created empty at construction and returns that same object as
 * the result. Finishing is allowed only while the project exists and its current name is
 * non-empty.
 */
using System;
using AstraSW.Data;
using AstraSW.UI.WPF.Wizard;
using AstraSW.Common.Collections;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Common;
using AstraSW.Common.Environment;

namespace BuildingDesign.Project.Wizard
{
    public class Data : OnePageWizardDataBase
    {
        private Project _project;

        public Data()
        {
            _project = Project.CreateEmpty();
        }
        public override bool CanFinish
        {
            // The null check must come first because the project name is read through _project.
            get { return _project != null && !String.IsNullOrEmpty(AstraSW.Common.Collections.Helper.CurrentOrDefault(_project.Name));
            }
        }
        public override object Result
        {
            get { return _project; }
        }

        /// <summary>
        /// After Clear, _project is null, so CanFinish is false and Result returns null.
        /// </summary>
        public override void Clear()
        {
            _project = null;
        }
    }
}
