/*
 * Short listing record for a tour, keyed by id with 0 meaning empty; its download paths are the
 * preview and screen as stored, and estateId links it to its Estate.
 */
using System.Collections.Generic;
using DomainLayer.MetaControl.DataValidation;

namespace DomainLayer.MetaControl.DataTypes
{
    public struct TourDescription : IMetaStruct
    {
        public string created;
        public int id;
        public string preview;
        public string screen;
        public string title;
        public string type;
        public string updated;
        public bool hidden;
        public int estateId;
        public IEnumerable<string> GetDownloadableFields() => new[] {preview, screen};


        public int GetKeyField()
        {
            return id;
        }

        public bool SameKeyField(IMetaStruct other)
        {
            return GetKeyField() == other.GetKeyField();
        }

        public bool IsDefault()
        {
            return id == 0;
        }
    }
}
