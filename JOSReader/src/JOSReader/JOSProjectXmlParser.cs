using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace JOSReader
{
    /// <summary>
    /// Reads a package's project.xml. Layout (texts in xml:lang variants: exact language, else "en",
    /// else the first, as in the category projects.xml; an element with a fabric attribute counts
    /// only for that fabric, one without it for every fabric):
    /// <code>
    /// &lt;project identifier="p1"&gt;
    ///   &lt;abstract xml:lang="en" id="a1"&gt;text&lt;/abstract&gt;
    ///   &lt;materials xml:lang="en" image="materials.png"&gt;&lt;material&gt;Thread&lt;/material&gt;&lt;/materials&gt;
    ///   &lt;fabrics&gt;&lt;fabric&gt;0330.0001&lt;/fabric&gt;&lt;/fabrics&gt;
    ///   &lt;presentables&gt;
    ///     &lt;presentable id="a1" type="abstract"&gt;&lt;icon_file&gt;icon.png&lt;/icon_file&gt;&lt;presentable_file&gt;a.png&lt;/presentable_file&gt;&lt;/presentable&gt;
    ///     &lt;presentable id="s1" type="video" fabric="0330.0001"&gt;&lt;vimeo_player&gt;https://...&lt;/vimeo_player&gt;&lt;/presentable&gt;
    ///   &lt;/presentables&gt;
    ///   &lt;steps&gt;&lt;step presentableID="s1" sewableID="w1" animation_start_second="5" animation_stop_second="9" fabric="..."&gt;
    ///     &lt;heading xml:lang="en"&gt;Cut&lt;/heading&gt;&lt;body xml:lang="en"&gt;html&lt;/body&gt;&lt;/step&gt;&lt;/steps&gt;
    ///   &lt;sewables&gt;&lt;sewable id="w1" loadType="sewMode_load" iconSource="w1.png" sewableSource="w1.vp3" sewableKind="vp3" fabric="..." other="x"&gt;
    ///     &lt;setting key="width" value="3.5"/&gt;&lt;/sewable&gt;&lt;/sewables&gt;
    /// &lt;/project&gt;
    /// </code>
    /// Other sewable attributes are settings outside a setting tag.
    /// </summary>
    public class JOSProjectXmlParser
    {
        /// <summary>
        /// What a presentable is for; video and image line up with StepResourcePresentableType.
        /// </summary>
        public enum PresentableType { video, image, @abstract, Video = video, Image = image, Abstract = @abstract }
        /// <summary>
        /// The element naming one file of a presentable; the values line up with StepResourceSubType.
        /// </summary>
        public enum PresentableKind { presentable_file, icon_file, vimeo_video, vimeo_player, vimeo_player_partial, Image = presentable_file, Icon = icon_file }

        /// <summary>
        /// Attributes named here are read into their own sewable fields. Every other attribute on a
        /// sewable becomes a setting, so adding a name here removes it from the settings.
        /// </summary>
        static readonly string[] SewableAttributes = ["id", "loadType", "iconSource", "sewableSource", "sewableKind", "fabric"];
        private readonly XmlElement _project;

        private JOSProjectXmlParser(XmlElement project) => _project = project;

        public static JOSProjectXmlParser Create(IJOSContentsProvider jos)
        {
            var doc = new XmlDocument();
            doc.Load(new MemoryStream(jos.GetStreamOnRootXml()));
            return new JOSProjectXmlParser((XmlElement)doc.SelectSingleNode(".//project"));
        }

        /// <summary>
        /// An element with a fabric attribute counts only on an exact match. With a null fabric,
        /// only elements without the attribute remain, because GetAttribute returns a string and
        /// never null.
        /// </summary>
        static IEnumerable<XmlElement> Elements(XmlNode parent, string path, string? fabric)
            => parent.SelectNodes(path)!.OfType<XmlElement>().Where(e => !e.HasAttribute("fabric") || e.GetAttribute("fabric") == fabric);

        /// <summary>
        /// The list is built so the sequence is enumerated once for all three lookups. Returns null
        /// only when there are no elements.
        /// </summary>
        static XmlElement? Localized(IEnumerable<XmlElement> elements, string lang)
        {
            var all = elements.ToList();
            return all.FirstOrDefault(e => e.GetAttribute("xml:lang") == lang)
                ?? all.FirstOrDefault(e => e.GetAttribute("xml:lang") == "en")
                ?? all.FirstOrDefault();
        }

        /// <summary>
        /// A missing or non-numeric attribute gives null rather than 0.
        /// </summary>
        static int? IntAttribute(XmlElement e, string name)
            => int.TryParse(e.GetAttribute(name), out var v) ? v : null;

        /// <summary>
        /// Keeps an absent attribute (null) apart from an empty one ("").
        /// </summary>
        static string? Attribute(XmlElement e, string name)
            => e.HasAttribute(name) ? e.GetAttribute(name) : null;

        public IEnumerable<string> ReadListOfAllowedFabrics()
            => _project.SelectNodes("fabrics/fabric")!.OfType<XmlElement>().Select(e => e.InnerText.Trim());

        public (string text, string? id)? ReadAbstract(string lang, string? fabric)
        {
            var e = Localized(Elements(_project, "abstract", fabric), lang);
            return e is null ? null : (e.InnerText.Trim(), Attribute(e, "id"));
        }

        public IEnumerable<(PresentableType presentableType, IEnumerable<(PresentableKind kind, string source)> items)> GetPresentablesForId(string id, string? fabric)
        {
            foreach (var p in Elements(_project, "presentables/presentable", fabric))
            {
                // Enum.TryParse is case-sensitive here, so the enums carry both lower-case and
                // capitalised names. A presentable with an unknown type is skipped.
                if (p.GetAttribute("id") != id || !Enum.TryParse<PresentableType>(p.GetAttribute("type"), out var type))
                    continue;
                var items = new List<(PresentableKind kind, string source)>();
                // Only child elements whose name is a PresentableKind are kept, in document order.
                // Others are ignored, so an entry can be yielded with no items.
                foreach (var item in p.ChildNodes.OfType<XmlElement>())
                    if (Enum.TryParse<PresentableKind>(item.Name, out var kind))
                        items.Add((kind, item.InnerText.Trim()));
                yield return (type, items);
            }
        }

        public (ICollection<string>, string)? ReadListMaterials(string lang)
        {
            // Materials are read with a null fabric, so only materials without a fabric attribute
            // are ever considered.
            var e = Localized(Elements(_project, "materials", null), lang);
            return e is null ? null : ((ICollection<string>)e.SelectNodes("material")!.OfType<XmlElement>().Select(m => m.InnerText.Trim()).ToList(), Attribute(e, "image"));
        }

        /// <summary>
        /// The step at a zero-based index among the steps for the fabric, or null past the last.
        /// </summary>
        public IStepInformation? GetStepAtIndex(int index, string lang, string? fabric)
        {
            // The index counts only the steps that pass the fabric filter. A negative index or one
            // past the last gives null.
            var step = Elements(_project, "steps/step", fabric).ElementAtOrDefault(index);
            if (step is null)
                return null;
            // GetAttribute gives "" when presentableID is absent, and that is the value used for
            // the resource lookup.
            var presentableID = step.GetAttribute("presentableID");
            var sewableID = Attribute(step, "sewableID");
            // Resources rely on the numeric values of PresentableType and PresentableKind lining
            // up with the step resource enums. Abstract entries are dropped first because that
            // type has no counterpart there.
            return new StepInformation
            {
                PresentableID = presentableID,
                SewableID = sewableID,
                StepIndex = index,
                animation_start_second = IntAttribute(step, "animation_start_second"),
                animation_stop_second = IntAttribute(step, "animation_stop_second"),
                Heading = Localized(Elements(step, "heading", null), lang)?.InnerText.Trim(),
                BodyHtml = Localized(Elements(step, "body", null), lang)?.InnerXml,
                Resources = GetPresentablesForId(presentableID, fabric)
                    .Where(p => p.presentableType != PresentableType.Abstract)
                    .SelectMany(p => p.items.Select(i => (i.source, (StepResourcePresentableType)p.presentableType, (StepResourceSubType)i.kind)))
                    .ToList(),
                Sewable = string.IsNullOrEmpty(sewableID) ? null : GetAllSewables(fabric).FirstOrDefault(s => s.Id == sewableID),
            };
        }

        /// <summary>
        /// This is lazy, so each enumeration re-reads the XML. Settings from setting tags come
        /// first, then the extra attributes.
        /// </summary>
        public IEnumerable<ISewable> GetAllSewables(string? fabric)
            => Elements(_project, "sewables/sewable", fabric).Select(e => (ISewable)new SewableItemFactory.Sewable
            {
                // A sewableKind that does not parse gives a null SewableKind.
                Id = Attribute(e, "id"),
                LoadType = Attribute(e, "loadType"),
                IconSource = Attribute(e, "iconSource"),
                SewableSource = Attribute(e, "sewableSource"),
                SewableKind = Enum.TryParse<ISewable.PresentableKind>(e.GetAttribute("sewableKind"), out var kind) ? kind : null,
                Settings = e.SelectNodes("setting")!.OfType<XmlElement>()
                    .Select(s => (ISewableSetting)new SewableItemFactory.SewableSetting { LocatedInSettingTag = true, Key = Attribute(s, "key"), Value = Attribute(s, "value") })
                    .Concat(e.Attributes.OfType<XmlAttribute>().Where(a => !SewableAttributes.Contains(a.Name))
                        .Select(a => (ISewableSetting)new SewableItemFactory.SewableSetting { LocatedInSettingTag = false, Key = a.Name, Value = a.Value }))
                    .ToList(),
            });

        private class StepInformation : IStepInformation
        {
            public string PresentableID { get; init; }
            public string SewableID { get; init; }
            public int StepIndex { get; init; }
            public int? animation_start_second { get; init; }
            public int? animation_stop_second { get; init; }
            public string Heading { get; init; }
            public string BodyHtml { get; init; }
            public ICollection<(string File, StepResourcePresentableType PresentableType, StepResourceSubType ResourceType)> Resources { get; init; }
            public ISewable Sewable { get; init; }
        }
    }
}
