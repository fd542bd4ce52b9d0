namespace BodyshopPartner.Utils.Decoder
{
    internal partial class EstimateDecoder
    {
        public static partial class CIECAEstimateImport
        {
        }
    }
}
