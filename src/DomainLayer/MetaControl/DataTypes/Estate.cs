/*
 * Serializable estate record keyed by id, where id 0 marks an empty record; it exposes title and
 * preview for display and offers only the preview path for download.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Serialization;

namespace DomainLayer.MetaControl.DataTypes
{
    [Serializable]
    public struct Estate : DataValidation.IMetaStruct, IPresentable
    {
        public int cnt_tours;
        public string created;

        public int id;
        public string preview;

        public string title;
        private bool isPortfolio;
        [NonSerialized] private List<int> tourIndices;
        /// <summary>
        /// Created on first read with capacity cnt_tours and never serialized; a negative cnt_tours
        /// makes the List constructor throw. As Estate is a struct, the list lives on whichever
        /// copy ran the getter.
        /// </summary>
        public List<int> TourIndices => tourIndices ?? (tourIndices = new List<int>(cnt_tours));

        public IEnumerable<string> GetDownloadableFields() => new[] {preview};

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
            return $"Estate[ id = {id}, title = {title}]";
        }

        public string Preview => preview;

        public string Title => title;

        public int Id => id;
    }
}
