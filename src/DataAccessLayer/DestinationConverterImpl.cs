/*
 * Converts destinations between three forms: http or https URLs, local paths under LocalPath, and
 * relative paths. ToRelative is the hub: ToRemote puts its result under RemotePath, and ToLocal
 * puts it under LocalPath. Before that, ToLocal renames API pseudonames to hashed ".pse" files,
 * drops the query and resolves ".." segments. Compare treats two destinations as equal when any of
 * these forms match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UniRx;
using UnityEngine;
using Zenject;

namespace DataAccessLayer
{
    public class   DestinationConverterImpl : IDestinationConverter, IDestinationConverterSettings
    {

        private const string filePrefix = "file:///";

        /// <summary>
        /// Both paths have public setters, and every conversion reads them at call time.
        /// </summary>
        public string LocalPath { get; set; } = Application.persistentDataPath;

        public string RemotePath { get; set; } = "https://tours.example/";


        #region IDestinationConverter implementation

        public string ToRemote(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            if (IsRemoteAbsolete(value))
                return value;

            // A local path maps back to its URL because ToRelative strips LocalPath first. For
            // example, "/models/a.jpg" is merged into RemotePath with one slash between.
            return Merge(RemotePath, ToRelative(value));
        }

        public string ToLocal(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            if (IsLocalAbsolete(value))
                return value;

            // Renaming happens before CutQueryString, which would drop the parameters and make
            // every call of one API method share a file. For example, "api/tours.getMeta?id=5"
            // becomes "api/<hash>.pse" before merging.
            if (IsPseudoname(value))
                value = PseudoNameToAssetName(value);

            return Merge(LocalPath, KeepWithinBase(CutQueryString(ToRelative(value))));
        }

        public string ToRelative(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            if (IsRelative(value, true))
            {
                return value;
            }
            else if (IsLocalAbsolete(value))
            {
                if (value.StartsWith(LocalPath))
                    return value.Substring(LocalPath.Length);
                else if (value.StartsWith(filePrefix))
                    return value.Substring(filePrefix.Length +LocalPath.Length);
                else
                    return value;
            }
            else if (IsRemoteAbsolete(value))
                return value.StartsWith(RemotePath) ? value.Substring(RemotePath.Length) : TrimDomain(value, true);
            else
                return value;
        }
        #endregion
        #region IDestinationConverterUtility

        /// <summary>
        /// Tries the cheapest test first and stops at the first match, so a URL and its cache path
        /// can match through a normalised form.
        /// </summary>
        public bool Compare(string first, string second) 
            => first.Equals(second) 
               || ToRelative(first) == ToRelative(second)
               || ToLocal(first) == ToLocal(second)
               || ToLocalWithPrefix(first) == ToLocalWithPrefix(second);

        public bool IsLocal(string value) => IsLocalAbsolete(value);

        public bool IsRemote(string value) => IsRemoteAbsolete(value);

        #endregion
        #region IDestinationConverterStaticUtility

        public static string PseudoNameToAssetName(string value)
        {
            if (!IsPseudoname(value))
                return value;
            // The hash covers the query string too, so each parameter set gets its own cache file,
            // and it is the same in every run, so a restart finds the file it cached before.
            return $"{GetPrefix(value)}{StableHash(GetEverythingAfterPrefix(value))}.pse";
        }

        /// <summary>
        /// Multiplies by 31 and adds each character, wrapping on overflow: "ab" gives 97 * 31 + 98
        /// = 3105. Long names can give a negative value, so the file name may start with '-'.
        /// </summary>
        private static int StableHash(string value)
        {
            unchecked
            {
                int hash = 0;
                foreach (var c in value)
                    hash = hash * 31 + c;
                return hash;
            }
        }

        public static string GetPrefix(string value)
        {
            var lastSlashPos = LastSlashBeforeQuery(value);
            // With no slash, the prefix is empty and GetEverythingAfterPrefix returns the whole
            // string. "api/tours.getList?p=a/b" splits into "api/" and "tours.getList?p=a/b".
            return value.Substring(0, lastSlashPos + 1);
        }

        public static string GetEverythingAfterPrefix(string value)
        {
            var lastSlashPos = LastSlashBeforeQuery(value);
            return value.Substring(lastSlashPos+1);
        }

        /// <summary>
        /// Slashes inside the query string are values, not path separators.
        /// </summary>
        private static int LastSlashBeforeQuery(string value)
        {
            var query = value.IndexOf('?');
            return query < 0 ? value.LastIndexOf('/') : value.LastIndexOf('/', query);
        }

        public static bool IsPseudoname(string value)
        {
            // Exact, case-sensitive match, so "tours.getmeta" is not a pseudoname.
            switch (GetName(value))
            {
                case "tours.getMeta":
                case "tours.getList":
                case "portfolio.getEstates":
                case "portfolio.getTours":
                case "estates.getList":
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the text between the last slash before the query and the last '?', e.g.
        /// "a/b/tours.getMeta?id=5" gives "tours.getMeta".
        /// </summary>
        public static string GetName(string value)
        {
            var lastSlashPos = LastSlashBeforeQuery(value);
            var indexOfparameters = value.LastIndexOf('?');
            // A '?' at index 0 counts as no query, so the name runs to the end.
            indexOfparameters = Mathf.Max(indexOfparameters, 0);
            if (indexOfparameters == 0)
                indexOfparameters = value.Length;

            
            if (lastSlashPos != -1)
            {
                lastSlashPos++;
            }
            lastSlashPos = Mathf.Max(lastSlashPos, 0);
            var name = value.Substring(lastSlashPos, indexOfparameters - lastSlashPos);
            return name;
        }

        #endregion

        public string ToLocalWithPrefix(string value)
        {
            var local = ToLocal(value);
            if (local.StartsWith(filePrefix))
                return local;
            else return filePrefix + local;
        }

        #region Boolean utility methods

        public bool IsRelative(string value, bool allowLeadSlash)
            => !IsRemoteAbsolete(value) && !IsLocalAbsolete(value) && (allowLeadSlash || !LeadSlash(value));

        public bool IsRemoteAbsolete(string value)
            => !string.IsNullOrEmpty(value) && (value.StartsWith("http://") || value.StartsWith("https://"));

        /// <summary>
        /// Counts drive-letter paths like "C:/x", file URLs and paths under LocalPath as local;
        /// backslash paths are not recognised.
        /// </summary>
        public bool IsLocalAbsolete(string value)

            => !string.IsNullOrEmpty(value) && ((value.Length > 3 && value[1] == ':' && value[2] == '/') || value.StartsWith(filePrefix) || value.StartsWith(LocalPath));

        #endregion

        #region String utility methods

        public string Merge(string a, string b)
        {
            // When a ends with a slash, b's leading slashes are trimmed, so Merge("root/", "//x")
            // gives "root/x". Merge("root", "x") also gives "root/x", and Merge("root", "/x")
            // keeps b's slash.
            if (a[a.Length - 1] == '/')
            {
                if (LeadSlash(b))
                    return a + b.TrimStart('/');
                else
                    return a + b;
            }
            else if (LeadSlash(b))
                return a + b;
            else
                return a + "/" + b;
        }

        #endregion

        #region Cutters

        private static string CutQueryString(string value)
        {
            int index = value.LastIndexOf('?');
            return index == -1 ? value : value.Substring(0, index);
        }

        private static string KeepWithinBase(string value)
        {
            // A value without ".." is returned unchanged, including any backslashes and "."
            // segments.
            var segments = value.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (Array.IndexOf(segments, "..") < 0)
                return value;

            var kept = new List<string>();
            foreach (var segment in segments)
            {
                if (segment.Length == 0 || segment == ".")
                    continue;
                // ".." removes the last kept segment but never climbs above the start, so
                // "a/../../b" gives "b" and "../.." gives "/". Empty and "." segments are dropped.
                if (segment == "..")
                {
                    if (kept.Count > 0)
                        kept.RemoveAt(kept.Count - 1);
                    continue;
                }
                kept.Add(segment);
            }

            return kept.Count == 0 ? "/" : string.Join("/", kept);
        }

        #endregion

        #region Chars

        private static bool LeadSlash(string value) => value[0] == '/';

        #endregion

        private static string TrimDomain(string value, bool saveLeadSlash)
        {
            // The scheme holds the first two slashes, so the third marks the end of the host. With
            // fewer than three slashes, index reaches the length and the result with the slash
            // kept is empty.
            int slashesFound = 0;

            int index = 0;
            
            while (index < value.Length)
            {
                if (value[index] == '/')
                {
                    slashesFound++;

                    if (slashesFound == 3)
                        break;
                }

                index++;
            }

            return value.Substring(index + (saveLeadSlash ? 0 : 1));
        }

    }
}
