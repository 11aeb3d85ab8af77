using System;

namespace DomainLayer.TourLauncher
{
    /// <summary>
    /// What the host app hands over to open a tour.
    /// </summary>
    [Serializable]
    public class TourConfigObject
    {
        public string tour_id;
        public string target_tex_resolution;
        public string meta_file_path;
        public string sd_core_folder_uri;
    }
}
