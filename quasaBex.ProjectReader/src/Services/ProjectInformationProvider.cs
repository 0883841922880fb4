/*
 * Serves information about one loaded project to the rest of the app through
 * IProjectInformationProvider: its abstract, allowed fabrics, materials list, steps, sewables and
 * named binary items. SetCurrentProjectID must run first, because it wraps the given stream in a
 * contents provider and builds a parser over it, and every project read goes through those two
 * objects. Some results are memoized in one dictionary keyed by kind, language and fabric and
 * guarded by a lock; switching or clearing the project empties it. Binary content is not loaded up
 * front: abstracts and step resources hand out factories that fetch bytes when invoked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quasaBex.ProjectReader.Interfaces;

namespace quasaBex.ProjectReader.Services
{
    internal class ProjectInformationProvider : IProjectInformationProvider
    {
        /// <summary>
        /// Both stay null until SetCurrentProjectID runs, and the parser always reads from the
        /// provider stored here.
        /// </summary>
        private JOSReader.IJOSContentsProvider? _jos = null;
        private JOSReader.JOSProjectXmlParser? _parser = null;
        public string ProjectID { get; set; } = null!;

        /// <summary>
        /// This is part of the cache key for language-dependent entries, so changing it makes later
        /// reads miss the cache rather than return text in the old language.
        /// </summary>
        public string TwoCharLanguageCode { get; set; } = "en";

        /// <summary>
        /// Category IDs used by the icon and fabric-choice switches below; some IDs appear there
        /// only as literals.
        /// </summary>
        private class Constants
        {
            public const string CategoryID_StabilizerGuide = "68002308";
            public const string CategoryID_Sewing1 = "68025639";
            public const string CategoryID_Quilting = "68025641";
            public const string CategoryID_Embroidering = "68025643";
            public const string CategoryID_GetStarted = "68025657";
            public const string CategoryID_AdvancedFeatures = "68025658";
            public const string CategoryID_Accessories = "68025659";
            public const string CategoryID_Needles = "68025661";
            public const string CategoryID_Stabilizers = "68025662";
        }

        private const string CKAbstract = "CKAbstract";
        private const string CKListOfAllowedFabrics = "CKListOfAllowedFabrics";
        private const string CKListMaterials = "CKListMaterials";
        /// <summary>
        /// Fixed key parts for entries that do not vary by language or fabric, so each such entry
        /// has a single slot whatever TwoCharLanguageCode is.
        /// </summary>
        private const string NoLangNeeded = "5f4778a0-d06f-4f5c-8161-f2b64ade123d";
        private const string NoFabricNeeded = "01f36112-3471-4f3f-9b23-85e8d3b54f21";

        /// <summary>
        /// The cache does not include the project ID in its key, so it must be emptied whenever the
        /// project changes.
        /// </summary>
        private Dictionary<(string,string,string),object> _cache = new ();
        /// <summary>
        /// The lock is held while getData runs, so concurrent callers wait instead of computing the
        /// same entry twice. A null result is not stored, so the next call runs getData again. A
        /// null fabric is a valid key part because tuple equality compares null elements without
        /// throwing.
        /// </summary>
        private T? GetThroughCache<T>(string cacheKey, string language, string fabric, Func<T?> getData) where T:class
        {
            lock (this)
            {
                var key = (cacheKey, language, fabric);
                if (_cache.TryGetValue(key, out var cached))
                    return (T?)cached;
                var data = getData();
                if (data is null)
                    return data;
                _cache[key] = data;
                return data;
            }
        }

        /// <summary>
        /// This is a fixed lookup from category ID to a font icon, and several IDs share the same
        /// icon. Any ID not listed returns null.
        /// </summary>
        string? IProjectInformationProvider.IconForCategoryIDOrNull(string categoryID, string categoryNameHint)
        {
            switch (categoryID)
            {
                case Constants.CategoryID_StabilizerGuide:
                    return quasaBex.App.Shared.Models.FontIcons.Stabilizers_24;
                case Constants.CategoryID_Sewing1:
                    return quasaBex.App.Shared.Models.FontIcons.Stitch_24;
                case "68017704":
                    return quasaBex.App.Shared.Models.FontIcons.Stitch_24;
                case Constants.CategoryID_Quilting:
                    return quasaBex.App.Shared.Models.FontIcons.Quilt_24;
                case Constants.CategoryID_Embroidering:
                    return quasaBex.App.Shared.Models.FontIcons.Embroidery_24;
                case Constants.CategoryID_GetStarted:
                    return quasaBex.App.Shared.Models.FontIcons.Getting_started_24;
                case Constants.CategoryID_AdvancedFeatures:
                    return quasaBex.App.Shared.Models.FontIcons.Features_24;
                case Constants.CategoryID_Accessories:
                    return quasaBex.App.Shared.Models.FontIcons.Accesories_24;
                case Constants.CategoryID_Needles:
                    return quasaBex.App.Shared.Models.FontIcons.Needle_24;
                case Constants.CategoryID_Stabilizers:
                    return quasaBex.App.Shared.Models.FontIcons.Stabilizers_24;

                case "68001969":
                    return quasaBex.App.Shared.Models.FontIcons.Embroidery_24;
                case "68002858":
                    return quasaBex.App.Shared.Models.FontIcons.Stitch_24;
                case "68017705":
                    return quasaBex.App.Shared.Models.FontIcons.Stitch_24;
                case "68002337":
                    return quasaBex.App.Shared.Models.FontIcons.User_manual_24;
                case "68002448":
                    return quasaBex.App.Shared.Models.FontIcons.Getting_started_24;
                case "68012596":
                    return quasaBex.App.Shared.Models.FontIcons.Accesories_24;
                case "68005928":
                    return quasaBex.App.Shared.Models.FontIcons.Needle_24;
                case "68008846":
                    return quasaBex.App.Shared.Models.FontIcons.Quilt_24;
                case "68017413":
                    return quasaBex.App.Shared.Models.FontIcons.User_manual_24;
                case "68013739":
                    return quasaBex.App.Shared.Models.FontIcons.User_manual_24;
                case "68013997":
                    return quasaBex.App.Shared.Models.FontIcons.Accesories_24;
                case "68016149":
                    return quasaBex.App.Shared.Models.FontIcons.Getting_started_24;
                case "68003931":
                    return quasaBex.App.Shared.Models.FontIcons.User_manual_24;
                case "68004098":
                    return quasaBex.App.Shared.Models.FontIcons.Getting_started_24;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Only two category IDs return true; every other ID, including null, returns false.
        /// </summary>
        bool IProjectInformationProvider.IsCategoryRequiringFabricChoice(string categoryID, string categoryNameHint)
        {
            switch (categoryID)
            {
                case Constants.CategoryID_Sewing1:
                    return true;
                case "68017704":
                    return true;
                default:
                    return false;
            }
        }

        IEnumerable<string>? IProjectInformationProvider.ListOfAllowedFabrics
            => GetThroughCache(CKListOfAllowedFabrics, NoLangNeeded, NoFabricNeeded, () => _parser?.ReadListOfAllowedFabrics().ToArray());
        private IAbstract? MakeAbstract(string? fabricOrNull)
        {
            // A null result means there is no abstract or no parser, and the whole abstract is
            // then null.
            var abstVal = _parser?.ReadAbstract(TwoCharLanguageCode, null);
            if (abstVal is null)
                return null;

            var (abstractText, abstractId) = abstVal.Value;
            string? icon = null;
            string? presentable = null;
            if (abstractId is not null)
            {
                // Only presentables of the Abstract type count. If several Icon or Image items
                // appear, the last one seen wins, because each match overwrites the earlier value.
                foreach (var x in _parser?.GetPresentablesForId(abstractId, fabricOrNull))
                {
                    if (x.presentableType == JOSReader.JOSProjectXmlParser.PresentableType.Abstract)
                    {
                        foreach (var item in x.items)
                        {
                            if (item.kind == JOSReader.JOSProjectXmlParser.PresentableKind.Icon)
                                icon = item.source;
                            if (item.kind == JOSReader.JOSProjectXmlParser.PresentableKind.Image)
                                presentable = item.source;
                        }
                    }
                }
            }

            // The factory holds the provider only weakly. After the project is switched or cleared
            // and the old provider is collected, invoking it yields null rather than reading a
            // disposed file. Any exception while reading also yields null.
            Func<Task<byte[]?>> MakeImageFactory(string? source, JOSReader.IJOSContentsProvider? provider)
            {
                WeakReference<JOSReader.IJOSContentsProvider?> weakRef = new WeakReference<JOSReader.IJOSContentsProvider?>(provider);
                if (source is not null)
                {
                    return () =>
                    {
                        if (weakRef.TryGetTarget(out var target))
                        {
                            try
                            {
                                return Task.FromResult(target.GetStreamNamedItem(source));
                            }
                            catch { }
                        }
                        return Task.FromResult((byte[]?)null);
                    };
                }
                else
                {
                    return NullResult;
                }
            }

            Task<byte[]?> NullResult()
                => Task.FromResult((byte[]?)null);

            return new Abstract
            {
                AbstractText = abstractText,
                ImageIcon = MakeImageFactory(icon, _jos),
                ImagePresentable = MakeImageFactory(presentable, _jos)
            };
        }

        /// <summary>
        /// Cached per language and fabric, so the same fabric asked for twice returns the same
        /// Abstract instance and the same factories.
        /// </summary>
        IAbstract? IProjectInformationProvider.GetAbstract(string? fabricOrNull)
            => GetThroughCache(CKAbstract, TwoCharLanguageCode, fabricOrNull!, () => MakeAbstract(fabricOrNull));

        (IEnumerable<string>, byte[]?)? IProjectInformationProvider.ListMaterials 
            => GetThroughCache<object>(
                CKListMaterials, TwoCharLanguageCode, NoFabricNeeded, 
                () => _parser?.ReadListMaterials(TwoCharLanguageCode)) is ValueTuple<ICollection<string>, string> d
                ? ((IEnumerable<string>, byte[]?)?)(d.Item1, _jos?.GetStreamNamedItem(d.Item2)) : null;

        private void ClearCaches()
        {
            lock(this)
                _cache.Clear();
        }
        /// <summary>
        /// The provider is disposed before the references are dropped. Factories already handed out
        /// then find either a disposed or a collected provider.
        /// </summary>
        void IProjectInformationProvider.ClearProject()
        {
            if (_jos is IDisposable disposable)
                disposable.Dispose();
            _jos = null;
            _parser = null;
            ProjectID = null!;
            ClearCaches();
        }

        void IProjectInformationProvider.SetCurrentProjectID(string projectID, System.IO.Stream stream, bool keepStreamOpen)
        {
            ProjectID = projectID;
            // The field is cleared before Dispose, so nothing reached through _jos during disposal
            // sees the old provider.
            if (_jos is IDisposable disposable)
            {
                _jos = null;
                disposable.Dispose();
            }
            // keepStreamOpen is passed through, so the caller decides whether disposing this
            // provider later also closes the stream.
            _jos = new JOSReader.JOSContentsProviderOnJOSFile(stream, keepStreamOpen);
            _parser = JOSReader.JOSProjectXmlParser.Create(_jos);
            // The caches are cleared after the new parser is set, so entries from the previous
            // project are not served for this one.
            ClearCaches();
        }

        /// <summary>
        /// This is a lazy iterator: nothing is read until it is enumerated, and _parser must be set
        /// by then or enumeration throws. It yields at most count steps and stops early at the
        /// first index the parser cannot supply. For example, startIndex 3 with count 2 asks for
        /// indices 3 and 4. A count of zero or less yields nothing.
        /// </summary>
        public IEnumerable<IStepInformation>? GetSteps(int startIndex, int count, string? fabricOrNull)
        {
            for (int i = startIndex, c = 0; c < count; ++i, ++c)
            {
                var info = _parser!.GetStepAtIndex(i, TwoCharLanguageCode, fabricOrNull);
                if (info is null)
                    yield break;
                yield return new StepInformation
                {
                    PresentableID = info.PresentableID,
                    StepIndex = i,
                    Heading = info.Heading,
                    BodyHtml = info.BodyHtml,
                    SewableID = info.SewableID,
                    animation_start_second = info.animation_start_second,
                    animation_stop_second = info.animation_stop_second,
                    Resources = MakeResources().ToArray(),
                    Sewable = Convert(info.Sewable),
                };

                // Each tuple carries a loader, the item name, the presentable type and the
                // sub-type. The loader reads _jos when it is called, not when it is created, so
                // after a project switch it reads from the new provider.
                IEnumerable<(Func<Task<byte[]?>>, string, StepResourcePresentableType, StepResourceSubType)> MakeResources()
                {
                    foreach (var item in info.Resources)
                    {
                        if (item.Item3 == JOSReader.StepResourceSubType.vimeo_video
                            || item.Item3 == JOSReader.StepResourceSubType.vimeo_player
                            || item.Item3 == JOSReader.StepResourceSubType.vimeo_player_partial)
                        {
                            yield return ((() => Task.FromResult(_jos!.GetStreamNamedItem(item.Item1)), item.Item1, Convert(item.Item2), Convert(item.Item3)));
                        }
                        else
                        {
                            yield return ((() => Task.FromResult(_jos!.GetStreamNamedItem(item.Item1)), item.Item1, Convert(item.Item2), Convert(item.Item3)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the reader's sub-type to this layer's enum. Unmapped values throw
        /// NotImplementedException.
        /// </summary>
        private static StepResourceSubType Convert(JOSReader.StepResourceSubType subType)
        {
            switch (subType)
            {
                case JOSReader.StepResourceSubType.presentable_file:
                    return StepResourceSubType.presentable_file;
                case JOSReader.StepResourceSubType.icon_file:
                    return StepResourceSubType.icon_file;
                case JOSReader.StepResourceSubType.vimeo_player:
                    return StepResourceSubType.vimeo_player;
                case JOSReader.StepResourceSubType.vimeo_player_partial:
                    return StepResourceSubType.vimeo_player_partial;
                case JOSReader.StepResourceSubType.vimeo_video:
                    return StepResourceSubType.vimeo_video;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Only video and image are mapped; any other value throws.
        /// </summary>
        private static StepResourcePresentableType Convert(JOSReader.StepResourcePresentableType presentableType)
        {
            switch (presentableType)
            {
                case JOSReader.StepResourcePresentableType.video:
                    return StepResourcePresentableType.video;
                case JOSReader.StepResourcePresentableType.image:
                    return StepResourcePresentableType.image;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// A step with no sewable gets null; otherwise only the icon and sewable sources are kept,
        /// in that order.
        /// </summary>
        private static (string, string)? Convert(JOSReader.ISewable? sewable)
            => sewable is null ? null : (sewable.IconSource, sewable.SewableSource);

        /// <summary>
        /// Returns null when no project is loaded. Wrapping happens lazily, on each enumeration.
        /// </summary>
        public IEnumerable<ISewable>? GetAllSewables(string? fabric)
            => _parser?.GetAllSewables(fabric).Select(x => new Sewable(x));

        /// <summary>
        /// Requires a loaded project, since the provider field is dereferenced without a null
        /// check.
        /// </summary>
        byte[]? IProjectInformationProvider.GetStreamNamedItem(string name)
            => _jos!.GetStreamNamedItem(name);

        /// <summary>
        /// This is a snapshot of a reader sewable. Settings are copied into an array, so later
        /// enumeration does not go back to the source.
        /// </summary>
        private record Sewable : ISewable
        {
            internal Sewable(JOSReader.ISewable src)
            {
                this.Id = src.Id;
                this.LoadType = src.LoadType;
                this.IconSource = src.IconSource;
                this.SewableSource = src.SewableSource;
                this.SewableKind = AdaptSewableKind(src.SewableKind);
                this.Settings = src.Settings.Select(x => AdaptSetting(x)).ToArray();
            }
            public string Id { get; set; } = null!;
            public string LoadType { get; set; } = null!;
            public ISewable.ELoadType? LoadTypeEnum
            {
                // The stored string is parsed on every read. Enum.TryParse is case-sensitive here
                // and also accepts numeric strings, so "Additive" parses but "additive" gives
                // null.
                get => Enum.TryParse<ISewable.ELoadType>(this.LoadType, out var result) ? result : null;
            }
            public string IconSource { get; set; } = null!;
            public string SewableSource { get; set; } = null!;
            public ISewable.PresentableKind? SewableKind { get; set; } = null;
            public ICollection<ISewableSetting> Settings { get; set; } = null!;

            private ISewable.ELoadType? AdaptLoadType(JOSReader.ISewable.ELoadType? loadTypeAsEnum)
                => loadTypeAsEnum is var value && value.HasValue ? value.Value switch
                {
                    JOSReader.ISewable.ELoadType.Overwrite => ISewable.ELoadType.Overwrite,
                    JOSReader.ISewable.ELoadType.Additive => ISewable.ELoadType.Additive,
                    JOSReader.ISewable.ELoadType.MoveAfter => ISewable.ELoadType.MoveAfter,
                    _ => null
                } : null;
            /// <summary>
            /// Kinds outside spx, sh7 and vp3 become null instead of throwing.
            /// </summary>
            private ISewable.PresentableKind? AdaptSewableKind(JOSReader.ISewable.PresentableKind? sewableKindOptional)
                => sewableKindOptional is var value && value.HasValue ? value.Value switch
                {
                    JOSReader.ISewable.PresentableKind.spx => ISewable.PresentableKind.spx,
                    JOSReader.ISewable.PresentableKind.sh7 => ISewable.PresentableKind.sh7,
                    JOSReader.ISewable.PresentableKind.vp3 => ISewable.PresentableKind.vp3,
                    _ => null,
                } : null;

            private ISewableSetting AdaptSetting(JOSReader.ISewableSetting x)
                => new SewableSetting(x);
        }

        /// <summary>
        /// Copies the three setting fields from the reader's setting when it is constructed.
        /// </summary>
        private record SewableSetting : ISewableSetting
        {
            internal SewableSetting(JOSReader.ISewableSetting stg)
            {
                this.LocatedInSettingTag = stg.LocatedInSettingTag;
                this.Key = stg.Key;
                this.Value = stg.Value;
            }
            public bool LocatedInSettingTag { get; set; }
            public string Key { get; set; } = null!;
            public string Value { get; set; } = null!;
        }

        /// <summary>
        /// The images are exposed as factories so that callers pay for reading bytes only when they
        /// ask for them.
        /// </summary>
        private class Abstract : IAbstract
        {
            public string AbstractText { get; init; } = null!;
            public Func<Task<byte[]?>> ImageIcon { get; init; } = null!;
            public Func<Task<byte[]?>> ImagePresentable { get; init; } = null!;
        }

        /// <summary>
        /// Its values are set once by GetSteps through the internal init accessors, and callers
        /// cannot change them afterwards.
        /// </summary>
        private class StepInformation : IStepInformation
        {
            public string PresentableID { get; internal init; } = null!;
            public string? SewableID { get; internal init; } = null!;
            public int StepIndex { get; internal init; }
            public string? Heading { get; internal init; }
            public string? BodyHtml { get; internal init; }
            public (string, string)? Sewable { get; internal init; }
            public ICollection<(Func<Task<byte[]?>>, string, StepResourcePresentableType, StepResourceSubType)>? Resources { get; internal init; }
            public int? animation_start_second { get; internal init; }
            public int? animation_stop_second { get; internal init; }
        }
    }
}
