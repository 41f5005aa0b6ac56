namespace Robotics.ConsumerProgramming.Helpers
{
    /// <summary>
    /// Helper class for media-related methods.
    /// </summary>
    public class MediaHelper
    {
        /// <summary>
        /// Retrieves the name of the image associated with the provided device type and variant.
        /// This can differ from the blob name, as multiple device types may share the same blob.
        /// </summary>
        /// <param name="deviceType">The device type.</param>
        /// <param name="deviceVariant">The device variant.</param>
        /// <returns>The image name.</returns>
        public static string GetImageName(int deviceType, int deviceVariant)
        {
            return deviceType switch
            {
                4 when deviceVariant == 1 => $"{deviceType}.{deviceVariant}",
                10 => deviceVariant switch
                {
                    0 or 1 => $"{deviceType}.1",
                    _ => deviceType.ToString()
                },
                36 when deviceVariant == 1 => "37",
                _ => deviceType.ToString()
            };
        }
        public static string GetBlobName(uint deviceType, uint? deviceVariant)
        {
            return deviceType switch
            {
                4 => deviceVariant switch
                {
                    0 or 2 or 3 => "MediaPackets/Belbevex_R38Li_R40Li_R45Li_R50Li/",
                    1 => "MediaPackets/Meltedor_1200R/",
                    _ => null
                },
                10 => deviceVariant switch
                {
                    0 or 1 => "MediaPackets/Belbevex_R70Li_R80Li/",
                    2 or 3 or 4 => "MediaPackets/DordeRen_RobR/",
                    _ => null
                },
                13 => "MediaPackets/Belbevex_R100LiC/",
                14 => "MediaPackets/Belbevex_P0.1/",
                18 => "MediaPackets/Belbevex_P0.2/",
                22 => "MediaPackets/DordeRen_RobS/",
                25 => "MediaPackets/Meltedor_EasiLife/",
                29 => "MediaPackets/Belbevex_P0.05/",
                30 => "MediaPackets/Meltedor_EasiLifeGo/",
                34 => "MediaPackets/Belbevex_P14.1/",
                35 => "MediaPackets/Belbevex_P14.1/",
                36 => "MediaPackets/Meltedor_P14.1/",
                37 => "MediaPackets/Meltedor_P14.2/",
                38 => "MediaPackets/Belbevex_P14.2E/",
                43 => "MediaPackets/Belbevex_P0.05GA/",
                _ => null
            };
        }
    }
}
