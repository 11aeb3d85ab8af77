/*
 * Pairs a tour's description with its full data: the key, title, preview and estate id all come
 * from description, and a target resolution is kept as a float clamped to the range 256 to 1542.
 */
using System;
using System.Collections.Generic;

namespace DomainLayer.MetaControl.DataTypes
{
    public struct Tour : DataValidation.IMetaStruct, IPresentable
    {
        public TourDescription description;
        public TourData data;
        private float targetResolution;
        private const int resolutionGapMax = 1542;
        private const int resolutionGapMin = 256;


        /// <summary>
        /// Truncates toward zero, e.g. 300.7 gives 300; reads 0 until TargetResolution is set.
        /// </summary>
        public int TargetResolution_Int => (int) targetResolution;

        /// <summary>
        /// The setter parses the text as a float and clamps it, so "100" reads back as "256" and
        /// "2000" as "1542"; text that does not parse throws ArgumentException, after TryParse has
        /// already set the stored value to 0.
        /// </summary>
        public string TargetResolution
        {
            get => targetResolution.ToString();
            set
            {
                if (float.TryParse(value, out targetResolution))
                    CheckGap(ref targetResolution);
                else
                {
                    throw new ArgumentException(
                        $"targetResolution param should be castable to float value type, but instead is: {value} ");
                }
            }
        }

        private void CheckGap(ref float value)
        {
            if (value < resolutionGapMin)
                value = resolutionGapMin;
            if (value > resolutionGapMax)
                value = resolutionGapMax;
        }

        public int EstateId => description.estateId;

        /// <summary>
        /// Throws on every call, so download paths cannot be gathered from a Tour itself.
        /// </summary>
        public IEnumerable<string> GetDownloadableFields()
        {
            throw new NotSupportedException();
        }

        public int GetKeyField()
        {
            return description.id;
        }

        public bool SameKeyField(DataValidation.IMetaStruct other)
        {
            return GetKeyField() == other.GetKeyField();
        }

        public bool IsDefault()
        {
            return GetKeyField() == 0;
        }


        public string Preview => description.preview;

        public string Title => description.title;


        public int Id => description.id;
    }
}
