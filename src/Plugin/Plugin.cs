using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using AstraSW.Common;
using AstraSW.Common.Documents;
using AstraSW.Common.Events;
using System.IO;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.Reporting;
using BuildingDesign.Views;
using AstraSW.Common.MVP.Presenters;
using BuildingDesign.Project;

namespace BuildingDesign.Plugin
{
    /// <summary>
    /// Add-on module contract covering licensing state, command bindings, import types and
    /// lifecycle hooks called by the host and the project.
    /// </summary>
    public interface IPlugin : INameDescription, IId<string>, IEnableable
    {
        bool IsFree { get; }
        string CertificationKey { get; set; }
        State State { get; }
        /// <summary>
        /// Date of the first activation.
        /// </summary>
        DateTime DateOfFirstRun { get; }//datum prve aktivacije
        /// <summary>
        /// Days still left in the trial period.
        /// </summary>
        int RemainingTrialDays { get; }//Broj dana jos za testiranje
        Version Version { get; }//verzija plugina

        /// <summary>
        /// Command bindings required for plugin
        /// </summary>
        /// <remarks>
        /// Key - Binding group name 
        /// - if plugin is active new bindings are inserted into position of first item binding with this group
        /// - multiple plugins can share same key name
        /// Value - collections of Command bindings
        /// Command bindings are used just once. At first plugin gets activeted. When deactivated command bindings are removed, on 
        /// next acivation new set of bindings is created
        /// </remarks>
        Dictionary<string, List<Tuple<CommandBinding, /*last asigned order in group*/int>>> CommandBindingGroups { get; }
        
       
        /// <summary>
        /// Maps each importable document type to a reader that builds the document from a stream.
        /// </summary>
        Dictionary<DocumentType, Func<Stream, IDocument>> ImportDocumentTypes { get; }

        /// <summary>
        /// Names of additional room property groups that must exist while the plugin is in use.
        /// </summary>
        IEnumerable<string> RequiredRoomAditionalPropertyGroups { get; }
        IList<ContextMenuCommandItemData> ContextMenuCommands { get; }

        /// <summary>
        /// Brush used for drawing plugin image
        /// </summary>
        Brush Brush { get; }

        /// <summary>
        /// Gets prerequisities for plugin
        /// </summary>
        /// <remarks>
        /// Collection contains ids of plugin prerequisites
        /// When plugin gets activated, all prerequisites also need to be activated
        /// Empty collection denotes that there is no prerequisites for plugin
        /// </remarks>
        IEnumerable<string> Prerequisities { get; }
        /// <summary>
        /// Location of the plugin's own data.
        /// </summary>
        string DataPath { get; }

        string ShortDescription { get; }

        /// <summary>
        /// resource path for plugin info page
        /// </summary>
        string InfoPath { get; }

        /// <summary>
        /// Load and unload hooks receive the host, while activation and deactivation hooks receive
        /// the current project.
        /// </summary>
        void OnLoaded(PluginHost host);
        void OnUnLoaded(PluginHost host);
        void OnActivated(BuildingDesign.Project.Project project);
        void OnDeActivated(BuildingDesign.Project.Project project);
        /// <summary>
        /// Called once a purchase completes.
        /// </summary>
        void OnPurchased();
        /// <summary>
        /// Lets the plugin add its items to the project report.
        /// </summary>
        void SetupReportItems(BuildingDesign.Project.Project project);
    }

    /// <summary>
    /// State of a plugin
    /// </summary>
    public enum State
    {
        /// <summary>
        /// Order runs from merely offered to registered; persisted numeric values depend on it.
        /// </summary>
        Available,
        Installed,
        Purchased,
        Registered
    }

}
