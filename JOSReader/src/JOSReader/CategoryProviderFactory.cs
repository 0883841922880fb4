/*
 * Loads per-machine category data from JSON resources embedded in an assembly, plus an optional
 * project XML document, and builds category providers from it. CreateOnEmbeddedResources fills the
 * two machine-keyed dictionaries and the XML once. CreateProvider then looks up both dictionaries
 * by the same machine ID and gives every provider the same shared XmlDocument.
 */
using JOSReader.Private;
using quasaBex.ProjectReader.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace JOSReader;

public class CategoryProviderFactory : ICategoryProviderFactory {
    /// <summary>
    /// Both maps are keyed by machine ID, and a machine needs an entry in each for CreateProvider
    /// to succeed.
    /// </summary>
    private Dictionary<string, CategoryNameBodyLookup> _machineNameBodyLookup = [];
    private Dictionary<string, List<CategoryTreeNode>> _machineCategories = [];
    private XmlDocument _projectXml;

    public static ICategoryProviderFactory CreateOnEmbeddedResources(
        Assembly assembly,
        ICollection<(string machineId, string resName)> categoryNamesBodiesResources,
        ICollection<(string machineId, string resName)> categoryTreeResources,
        string projectXmlResourceName
        ) {
        var factory = new CategoryProviderFactory();

        foreach (var (machineId, resName) in categoryNamesBodiesResources) {
            var stream = new StreamReader(
                assembly.GetManifestResourceStream(resName),
                System.Text.Encoding.UTF8,
                detectEncodingFromByteOrderMarks: false);
            var jsonStr = stream.ReadToEnd();

            var json = JsonConvert.DeserializeObject<CategoryNameBodyLookup>(jsonStr);
            // If a machine ID appears twice in the list, the later resource replaces the earlier
            // lookup.
            factory._machineNameBodyLookup[machineId] = json;
        }

        foreach (var (machineId, resName) in categoryTreeResources) {
            var stream = new StreamReader(
                assembly.GetManifestResourceStream(resName),
                System.Text.Encoding.UTF8,
                detectEncodingFromByteOrderMarks: false);
            var jsonStr = stream.ReadToEnd();

            var json = JsonConvert.DeserializeObject<List<CategoryTreeNode>>(jsonStr);
            factory._machineCategories[machineId] = json;
        }

        // The project XML is optional: a null name, or a resource the assembly does not contain,
        // leaves _projectXml null, and providers then receive null.
        if (projectXmlResourceName != null) {
            var xmlStream = assembly.GetManifestResourceStream(projectXmlResourceName);
            if (xmlStream != null) {
                var reader = new StreamReader(xmlStream, Encoding.UTF8);
                var xml = new XmlDocument();
                // With PreserveWhitespace false, insignificant whitespace is dropped while
                // loading, so the tree holds only content nodes.
                xml.PreserveWhitespace = false;
                xml.Load(reader);
                factory._projectXml = xml;
            }
        }

        return factory;
    }

    /// <summary>
    /// Indexing the dictionaries throws KeyNotFoundException for a machine ID that was not in both
    /// resource lists at creation.
    /// </summary>
    ICategoryProvider ICategoryProviderFactory.CreateProvider(string machineID, bool fabricChoiceShouldBeEmpty) {
        return new CategoryProvider(
            machineID,
            _machineNameBodyLookup[machineID],
            _machineCategories[machineID],
            _projectXml,
            fabricChoiceShouldBeEmpty);
    }
}
