/*
 * Gives typed access to the strings in the embedded resource BodyshopPartner.Properties.Resources.
 * Each property looks up its value on every read through one shared ResourceManager, using the
 * current UI culture, and a name with no entry in the resources yields null rather than an
 * exception.
 */
using System.Resources;

namespace BodyshopPartner.Properties
{
    internal static class Resources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("BodyshopPartner.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// nameof ties the lookup key to the property name, so renaming a property also requires
        /// renaming its resource entry.
        /// </summary>
        internal static string Msg_NewJobUploaded => resourceManager.GetString(nameof(Msg_NewJobUploaded));

        internal static string Msg_NewJobUploadError => resourceManager.GetString(nameof(Msg_NewJobUploadError));

        internal static string Label_Status_Started => resourceManager.GetString(nameof(Label_Status_Started));

        internal static string Label_Status_Stopped => resourceManager.GetString(nameof(Label_Status_Stopped));

        internal static string Msg_QbConnection_Title => resourceManager.GetString(nameof(Msg_QbConnection_Title));

        internal static string Msg_QbConnection_Msg => resourceManager.GetString(nameof(Msg_QbConnection_Msg));

        internal static string Msg_QbConnected_Title => resourceManager.GetString(nameof(Msg_QbConnected_Title));

        internal static string Msg_QbConnected_Msg => resourceManager.GetString(nameof(Msg_QbConnected_Msg));

        internal static string Msg_QbDisconnection_Title => resourceManager.GetString(nameof(Msg_QbDisconnection_Title));

        internal static string Msg_QbDisconnection_Msg => resourceManager.GetString(nameof(Msg_QbDisconnection_Msg));
    }
}
