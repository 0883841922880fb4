/*
 * Returns new, empty, mutable records typed as their read-only interfaces.
 */
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using static JOSReader.ISewable;

namespace JOSReader
{
    public static class SewableItemFactory
    {
        public static ISewableSetting MakeSewableSettings() => new SewableSetting();
        public static ISewable MakeSewable() => new Sewable();
        internal record SewableSetting : ISewableSetting
        {
            public string? Value { get; set; }
            public bool LocatedInSettingTag { get; set; }
            public string? Key { get; set; }
        }
        internal record Sewable : ISewable
        {
            public string? LoadType { get; set; }
            /// <summary>
            /// Parses LoadType again on each read, case-sensitively. Null or unknown text gives
            /// null. Numeric text is also accepted, and an alias such as Overwrite yields the same
            /// value as embroideryEdit_clearAndLoad.
            /// </summary>
            public ELoadType? LoadTypeEnum => Enum.TryParse<ELoadType>(LoadType, out var result) ? result : null;
            public string? IconSource { get; set; }
            public string? SewableSource { get; set; }
            public PresentableKind? SewableKind { get; set; }
            public ICollection<ISewableSetting>? Settings { get; set; }
            public string? Id { get; set; }
        }
    }  
}
