/*
 * Full tour record holding asset paths, floors, skyboxes and clickables, which it turns into the
 * list of URLs to download. GetDownloadableFields yields screen and preview, then model and
 * material joined to baseurl, then every skybox face at the highest listed resolution, then both
 * floor images joined to tour_baseurl. The nested types mirror that structure; the vector and
 * quaternion types are plain lists of doubles handed to the Unity-space converter on request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace DomainLayer.MetaControl.DataTypes
{
    public struct TourData : DataValidation.IMetaStruct
    {
        public int id;
        public string type;
        public string created;
        public string updated;
        public string status;
        public string title;
        public string baseurl;
        public string tour_baseurl;
        public string screen;
        public string preview;
        public string model;
        public string mtl;
        public int[][] passways;
        public Dictionary<string, Floor> floors;
        public List<int> resolutions;
        public Dictionary<string, Skybox> skyboxes;
        public StartPoint start;
        public bool binocular;
        /// <summary>
        /// Model and Mtl prefix baseurl, while screen and preview are used as stored.
        /// </summary>
        public string Model => baseurl + model;
        public string Mtl => baseurl + mtl;

        public struct Floor
        {
            public string title;
            public string small;
            public string big;
        }

        /// <summary>
        /// One panorama point; its key in skyboxes names its face images, and revision becomes the
        /// query string of each.
        /// </summary>
        public struct Skybox
        {
            public int? floor;
            public VelvovexVector3 pos;
            public VelvovexQuaternion q;
            public double? markerY;
            public int revision;
            public bool disabled;
            public Dictionary<string, object> audio;
        }

        /// <summary>
        /// Where the tour opens: a skybox number and an orientation.
        /// </summary>
        public struct StartPoint
        {
            public int skybox;
            public VelvovexQuaternion q;
        }

        public class VelvovexQuaternion : System.Collections.Generic.List<double>
        {
            public Quaternion GetA()
            {
                return Core.Utils.ToUnitySpaceConverter.QuaternionA(this);
            }

            public Quaternion GetB()
            {
                return Core.Utils.ToUnitySpaceConverter.QuaternionB(this);
            }
        }

        public class VelvovexVector3 : System.Collections.Generic.List<double>
        {
            /// <summary>
            /// Fewer than three components give Vector3.zero; otherwise the doubles are narrowed to
            /// float before conversion.
            /// </summary>
            public Vector3 Get()
            {
                return Count < 3
                    ? Vector3.zero
                    : Core.Utils.ToUnitySpaceConverter.Vector3((float) this[0], (float) this[1], (float) this[2]);
            }
        }

        public class Clickable
        {
            public class Action
            {
                public string type;
                public int skybox;
                public VelvovexQuaternion q;
                public string url;
            }

            public class Label
            {
                public float? aspect_ration = 1f;
                public int? padding = 0;
                [CanBeNull] public string text;
                public string text_align = "center";
                public string font_family = "sans-serif";
            }

            public string type;
            [CanBeNull] public string title;
            public Action action;
            public VelvovexVector3 pos;
            private Label label;
            public VelvovexVector3 intersect;
            public int? size;
            public bool? prespective;
            public bool? normal;
            public bool? fixed_orientation;
            public string object_id;
        }

        public Clickable[] clickable;

        /// <summary>
        /// Returns the four base paths, then skybox faces, then floor images. floors and skyboxes
        /// must be non-null here; a null resolutions list drops only the skybox part.
        /// </summary>
        public IEnumerable<string> GetDownloadableFields()
        {
            var zeroLod = new List<string>
            {
                screen,
                preview,
                Model,
                Mtl,
            };
            var skyboxFields = GetDownloadableFieldsFromSkyboxes();
            var floorFields = GetDownloadableFieldsFromFloors();
            return zeroLod.Concat(skyboxFields).Concat(floorFields);
        }

        private IEnumerable<string> GetDownloadableFieldsFromFloors()
        {
            var floorFields = new List<string>();
            // Each floor adds its big image and then its small one, in the dictionary's
            // enumeration order.
            foreach (var key in floors.Keys)
            {
                var value = floors[key];
                floorFields.Add(tour_baseurl + value.big);
                floorFields.Add(tour_baseurl + value.small);
            }

            return floorFields;
        }

        private IEnumerable<string> GetDownloadableFieldsFromSkyboxes()
        {
            var skyboxFields = new List<string>();
            if (resolutions == null)
            {
                Debug.Log($"Resolutions is null for tour : {title}");
                return Enumerable.Empty<string>();
            }

            // Max throws on an empty list; only the highest resolution is fetched, e.g. [512,
            // 1024, 2048] picks 2048.
            var maxResolution = resolutions.Max();
            foreach (var key in skyboxes.Keys)
            {
                var value = skyboxes[key];
                // Six faces per skybox, numbered 0 to 5: with baseurl "b/", resolution 2048, key
                // "3" and revision 7 the first is "b/2048/3-0.jpg?7". A binocular tour adds left
                // and right copies, giving 18 URLs per skybox instead of 6.
                for (var i = 0; i < 6; i++)
                {
                    skyboxFields.Add($"{baseurl}{maxResolution}/{key}-{i}.jpg?{value.revision}");
                    if (!binocular)
                        continue;
                    skyboxFields.Add(
                        $"{baseurl}{maxResolution}/left/{key}-{i}.jpg?{value.revision}");
                    skyboxFields.Add(
                        $"{baseurl}{maxResolution}/right/{key}-{i}.jpg?{value.revision}");
                }
            }

            return skyboxFields;
        }

        public int GetKeyField()
        {
            return id;
        }

        public bool SameKeyField(DataValidation.IMetaStruct other)
        {
            return GetKeyField() == other.GetKeyField();
        }

        public bool IsDefault()
        {
            return id == 0;
        }

        public override string ToString()
        {
            return $"Title: {title}\nId: {id}";
        }
    }
}
