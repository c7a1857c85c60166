/*
 * Defines how the realtime server is hosted and which cloud region to use. Each region carries a
 * readable label in a DescriptionAttribute.
 */
using System.ComponentModel;

namespace HolodeckClient.Photon
{
    /// <summary>
    /// PublicCloud is 0, which is also the default value of any unassigned field of this type.
    /// </summary>
    public enum PhotonHostingType
    {
        PublicCloud = 0,
        SelfHosted
    }

    /// <summary>
    /// Values run from Eu = 0 to Ussc = 13 in declaration order, so reordering or inserting members
    /// changes their numbers.
    /// </summary>
    public enum PhotonRegionCode
    {
        [Description("Europe")]
        Eu = 0,

        [Description("Asia")]
        Asia,

        [Description("Australia")]
        Au,

        [Description("Canada, East")]
        Cae,

        [Description("Chinese Mainland (requires additional setup)")]
        Cn,

        [Description("India")]
        In,

        [Description("Japan")]
        Jp,

        [Description("South Africa")]
        Za,

        [Description("South America")]
        Sa,

        [Description("South Korea")]
        Kr,

        [Description("Turkey")]
        Tr,

        [Description("USA, East")]
        Us,

        [Description("USA, West")]
        Usw,

        [Description("USA, South Central")]
        Ussc
    }
}
