// Stand-in for SharePoint: the feature receiver types, as SharePoint hands them to a receiver.
namespace Microsoft.SharePoint
{
    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
        public SPFeatureDefinition Definition { get; set; }
    }

    public class SPFeature
    {
        /// <summary>The web application, site or web the feature is activated on.</summary>
        public object Parent { get; set; }
    }

    public class SPFeatureDefinition
    {
        public string DisplayName { get; set; }
    }
}

namespace Microsoft.SharePoint.Workflow
{
    /// <summary>Stand-in: lets the parts' using line resolve; nothing calls into this namespace.</summary>
    public class SPWorkflow { }
}
