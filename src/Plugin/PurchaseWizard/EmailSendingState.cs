/*
 * Stages of sending an email: in progress, then succeeded or failed.
 */
using System.Windows;
using AstraSW.Common.Events;
using BuildingDesign.Project;
using BuildingDesign.Plugin;

namespace BuildingDesign.Plugin.PurchaseWizard
{
    public enum EmailSendingState
    {
        Sending,
        Succeded,
        Failed
    }
}
