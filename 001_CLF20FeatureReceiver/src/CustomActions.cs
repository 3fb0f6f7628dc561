/*
 * Writes install-time diagnostics through Logger, recording whether the feature and its parent are
 * null, and Logger writes nothing unless its LogSwitch has been set true; the other lifecycle
 * overrides do nothing.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;

namespace CLF20FeatureReceiver
{
    /// <summary>
    /// SPFeatureReceiver that logs diagnostic information when the feature is installed.
    /// </summary>
    public class CustomActions : SPFeatureReceiver
    {
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            try
            {
                Logger.WriteLog("In FeatureInstalled().");
                Logger.WriteLog("properties.Feature==null: " + Convert.ToString(properties.Feature == null));
                // When Feature is null, reading Parent throws, and the catch below logs that
                // exception's message instead.
                Logger.WriteLog("properties.Feature.Parent==null: " + Convert.ToString(properties.Feature.Parent == null));
            }
            catch (System.Exception ex)
            {
                // WriteLog catches its own errors and returns their message, which is discarded
                // here.
                Logger.WriteLog(ex.Message);
            }
        }
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }
    }
}
