/*
 * Answers category and project queries over an in-memory category tree. Localized category names
 * and bodies come from lookup lists, and project names and abstracts come from an XML document.
 * The constructor indexes names and bodies by category id. Tree queries walk the root list
 * breadth-first, using a list as a FIFO queue, while project listings under a node use a
 * depth-first walk of its descendants. Category and project objects are wrappers built on each
 * call; they hold references to the shared tree node and project XML and read project text only
 * when asked. The fabric list is cached in a static dictionary keyed by machine ID and shared by
 * every provider instance.
 */
using quasaBex.ProjectReader.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace JOSReader.Private
{
    internal static class CategoryTreeNodeHelpers
    {
        // partial Recursive visitor for this tree for all child items
        internal static void RecursiveVisitor(this CategoryTreeNode node, Action<CategoryTreeNode> f)
        {
            // Visits descendants in depth-first pre-order: f runs on each child before that
            // child's own subtree. The starting node itself is never passed to f, and a null kids
            // list ends that branch.
            foreach (var x in node.kids ?? Enumerable.Empty<CategoryTreeNode>())
            {
                f(x);
                x.RecursiveVisitor(f);
            }
        }
    }
    /// <summary>
    /// One node of the category tree. Any of its category id, children, project id, last-level flag
    /// and fabric list may be null.
    /// </summary>
    internal class CategoryTreeNode
    {
        /// <summary>
        /// Write-only alias: assigning category stores into categoryID, so whichever of the two is
        /// assigned last wins.
        /// </summary>
        public string? category 
        {
            set { categoryID = value; }
        }
        public string? categoryID { get; set; }
        
        public List<CategoryTreeNode>? kids { get; set; }
        
        /// <summary>
        /// ContainsProjects reports true only when this is true; null counts as false.
        /// </summary>
        public bool? lastLevel { get; set; }
        
        public string? projectID { get; set; }
        /// <summary>
        /// Null lets the project pass any fabric filter in GetFilteredProjects, while an empty list
        /// passes only an unfiltered query.
        /// </summary>
        public List<string>? allowed_fabrics { get; set; }
    }
    internal class CategoryNameBodyItem
    {
        public string? categoryId { get; set; }
        /// <summary>
        /// Each inner array is read as a [language code, text] pair; Lookup ignores null arrays and
        /// arrays of any other length.
        /// </summary>
        public List<string[]>? iso639_1_value { get; set; }
    }
    internal class CategoryNameBodyLookup
    {
        public List<CategoryNameBodyItem>? name { get; set; }
        public List<CategoryNameBodyItem>? body { get; set; }
    }
    internal class CategoryProvider : ICategoryProvider
    {
        private Dictionary<string, CategoryNameBodyItem> categoryNameLookup { get; set; }
        private Dictionary<string, CategoryNameBodyItem> categoryBodyLookup { get; set; }
        /// <summary>
        /// Root nodes of the tree, kept by reference; every walk in this class starts from this
        /// list.
        /// </summary>
        private readonly List<CategoryTreeNode> _categoryTreeNode;
        private readonly XmlDocument _projectXml;
        private readonly string _machineID;
        private readonly bool _fabricChoiceShouldBeEmpty;
        /// <summary>
        /// Indexes the name and body lists by categoryId; when two entries share an id, the later
        /// one replaces the earlier.
        /// </summary>
        internal CategoryProvider(string machineID, 
            CategoryNameBodyLookup categoryNameBodyLookup, 
            List<CategoryTreeNode> categoryTreeNodes,
            XmlDocument projectXml,
            bool fabricChoiceShouldBeEmpty) 
        {
            _machineID = machineID;
            _fabricChoiceShouldBeEmpty = fabricChoiceShouldBeEmpty;

            // build dictionary from structure of name list
            var nameDict = new Dictionary<string, CategoryNameBodyItem>();
            categoryNameLookup = nameDict;
            foreach (var n in categoryNameBodyLookup.name)
            {
                nameDict[n.categoryId] = n;
            }

            // build dictionary from structure of body list
            var bodyDict = new Dictionary<string, CategoryNameBodyItem>();
            categoryBodyLookup = bodyDict;
            foreach (var b in categoryNameBodyLookup.body)
            {
                bodyDict[b.categoryId] = b;
            }

            _categoryTreeNode = categoryTreeNodes;
            _projectXml = projectXml;
        }

        // handle bad category IDs in entire attached provider code here.
        static string Lookup(Dictionary<string, CategoryNameBodyItem>dict,string categoryID, string twoCharLanguageCode)
        {
            CategoryNameBodyItem value;
            // An unknown id gives "". Otherwise three passes run over the pairs: exact language,
            // then "en", then the first pair of any language. Example: pairs (de, Kleid), (en,
            // Dress) asked for "fr" find nothing in pass 1 and return "Dress" in pass 2; only (de,
            // Kleid) asked for "it" returns "Kleid" in pass 3. The result falls through to "" only
            // when no two-element pair exists.
            if (dict.TryGetValue(categoryID, out value))
            {
                foreach (int grade in new int[] { 1, 2, 3 })
                {
                    foreach (var x in value.iso639_1_value.Where(x => x?.Count() == 2))
                    {
                        // perfect match
                        if (grade == 1 && x[0] == twoCharLanguageCode)
                        {
                            return x[1];
                        }
                        // english fallback
                        if (grade == 2 && x[0] == "en")
                        {
                            return x[1];
                        }
                        // we've given up on a localized match (say unexpected 'ru' language requested was not present in xml) to give raw ?value?
                        if (grade == 3)
                        {
                            return x[1];
                        }
                    }
                }
            }
            return "";
        }
        string ICategoryProvider.NameOfCategory(string categoryID, string twoCharLanguageCode)
        {
            return Lookup(categoryNameLookup, categoryID, twoCharLanguageCode);
        }
        string ICategoryProvider.BodyOfCategory(string categoryID, string twoCharLanguageCode)
        {
            return Lookup(categoryBodyLookup, categoryID, twoCharLanguageCode);   
        }
        ICategoryNode? ICategoryProvider.LookupCategory(string categoryID)
        {
            var queue = new List<CategoryTreeNode>();
            // Searches breadth-first from the roots, so the shallowest node with the id wins and
            // roots are checked before any child. A new wrapper is returned on each call, or null
            // when no node matches.
            foreach(var  n in _categoryTreeNode)
            {
                queue.Add(n);
            }
            while (queue.Count > 0) 
            {
                // process FIFO for roughly breadth-first-search
                var node = queue.First();
                // RemoveAt(0) shifts the rest of the list down, which makes the list behave as a
                // FIFO queue.
                queue.RemoveAt(0);
                if (node.categoryID?.Equals(categoryID) == true)
                {
                    return new CategoryNode(node, _projectXml, _fabricChoiceShouldBeEmpty);
                }
                foreach(var subNode in node.kids ?? Enumerable.Empty<CategoryTreeNode>())
                {
                    queue.Add(subNode);
                }
            }
            return null;
        }
        IEnumerable<ICategoryNode> ICategoryProvider.SubcategoriesForCategory(string categoryID)
        {
            // Nodes without a categoryID are dropped. The Select is lazy, so every enumeration
            // builds fresh CategoryNode objects.
            IEnumerable<ICategoryNode> Result(IEnumerable<CategoryTreeNode> list)
            {
                return list
                    .Where(node => !string.IsNullOrEmpty(node.categoryID))
                    .Select(node => new CategoryNode(node, _projectXml, _fabricChoiceShouldBeEmpty));
            }
            // A null or empty id means the top of the tree and gives the root nodes. Otherwise the
            // first matching node found breadth-first supplies its children, and an unknown id
            // gives an empty sequence.
            if (string.IsNullOrEmpty(categoryID))
            {
                // TOP OF TREE: special case
                return Result(_categoryTreeNode); 
            }
            // copy partial code from above -- there's no break so a little bit of code duplication is ok, watch out for regression risks
            var queue = new List<CategoryTreeNode>();
            foreach (var n in _categoryTreeNode)
            {
                queue.Add(n);
            }
            while (queue.Count > 0)
            {
                // process FIFO for roughly breadth-first-search
                var node = queue.First();
                queue.RemoveAt(0);
                // copy partial code from above, once we have the node we don't need the whole thing, return in that case:
                if (node.categoryID?.Equals(categoryID) == true)
                {
                    return Result(node.kids ?? Enumerable.Empty<CategoryTreeNode>());
                }
                foreach (var subNode in node.kids ?? Enumerable.Empty<CategoryTreeNode>())
                {
                    queue.Add(subNode);
                }
            }
            return Enumerable.Empty<quasaBex.ProjectReader.Interfaces.ICategoryNode>();
        }
        IEnumerable<string> ICategoryProvider.GetAllProjects()
        {
            // Lazy iterator: nothing is walked until enumeration begins. Only children of dequeued
            // nodes are examined, so a projectID set on a root node itself is not returned. Ids
            // come out in breadth-first order of first appearance, with duplicates skipped.
            var queue = new List<CategoryTreeNode>();
            foreach (var n in _categoryTreeNode)
            {
                queue.Add(n);
            }
            var collected = new HashSet<string>();
            while (queue.Count > 0)
            {
                // process FIFO for roughly breadth-first-search
                var node = queue.First();
                queue.RemoveAt(0);
                foreach (var subNode in node.kids ?? Enumerable.Empty<CategoryTreeNode>())
                {
                    // new value?
                    var str = subNode.projectID;
                    if (!string.IsNullOrEmpty(str) && !collected.Contains(str)) // intentionally skip duplicate entries
                    {
                        collected.Add(str);
                        yield return str;
                    }
                    // more to do
                    queue.Add(subNode);
                }
            }
        }
        /// <summary>
        /// Static and keyed only by machine ID, so a second provider with the same machine ID gets
        /// the first provider's list without walking its own tree.
        /// </summary>
        static Dictionary<string,IEnumerable<string>> _allAllowedFabricsCache = new();
        /// <summary>
        /// Guards the cache dictionary. It is held only for the lookup and for the store, not for
        /// the walk.
        /// </summary>
        static readonly object _lock = new object();
        IEnumerable<string> ICategoryProvider.GetAllAllowedFabrics()
        {
            // When set, the method returns empty without reading or filling the cache.
            if (_fabricChoiceShouldBeEmpty) 
            {
                return Enumerable.Empty<string>();
            }
            lock (_lock)
            {
                if (_allAllowedFabricsCache?.TryGetValue(_machineID, out var res) == true)
                {
                    return res;
                }
            }
            // try to avoid sorting twice, we will keep track of the first position an entry was discovered.
            var counter = new Dictionary<string, int>();
            // Walks breadth-first from the roots, including the roots' own fabrics, and gives each
            // fabric the index at which it was first seen. Example: a root with (cotton, silk) and
            // a child with (silk, denim) yield cotton 0, silk 1, denim 2.
            var queue = new List<CategoryTreeNode>();
            foreach (var n in _categoryTreeNode)
            {
                queue.Add(n);
            }
            int nextN = 0;
            while (queue.Count > 0)
            {
                // process FIFO for roughly breadth-first-search
                var node = queue.First();
                queue.RemoveAt(0);
                foreach (var fab in node.allowed_fabrics ?? Enumerable.Empty<string>())
                {
                    if (!counter.ContainsKey(fab))
                    {
                        counter[fab] = nextN++;
                    }
                }
                foreach (var subNode in node.kids ?? Enumerable.Empty<CategoryTreeNode>())
                {
                    queue.Add(subNode);
                }
            }
            // The walk runs outside the lock, so two threads that both miss the cache may each
            // compute a list, and the later store replaces the earlier. Ordering by first-seen
            // index returns fabrics in discovery order, e.g. cotton, silk, denim.
            lock(_lock) 
            { 
                var res = counter.Select(x => (x.Key, x.Value)).OrderBy(x=>x.Value).Select(x=>x.Key).ToList(); // sort by index within discovery order
                _allAllowedFabricsCache[_machineID] = res;
                return res;
            }
        }
        /// <summary>
        /// Project view that holds only its id, its fabrics and the shared project XML. Name and
        /// abstract are looked up in the XML on each call.
        /// </summary>
        internal class Project : quasaBex.ProjectReader.Interfaces.IProject
        {
            internal XmlDocument? ProjectXml { get; init; }
            public string? ProjectID { get; internal init; }
            internal ICollection<string>? AllowedFabrics { get; init; }
            IEnumerable<string> IProject.AllowedFabrics => AllowedFabrics ?? Enumerable.Empty<string>();
            internal enum EGetElementResult
            {
                innerText,
                innerXml
            }
            string GetElement(string elementName, string twoCharLanguageCode, EGetElementResult resultType)
            {
                // innerText results have their line breaks turned into spaces; innerXml is
                // returned unchanged, markup included.
                string Result(XmlElement elem)
                {
                    switch(resultType)
                    {
                        case EGetElementResult.innerText:
                            return LineBreakFiltered(elem.InnerText);
                        case EGetElementResult.innerXml:
                            return elem.InnerXml;
                        default:
                            return "";
                    }
                }
                
                if (ProjectXml == null)
                {
                    return "";
                }
                // compare the identifier directly instead of pasting it into the XPath query
                XmlNode? projectNode = null;
                // Takes the first project element in document order whose identifier attribute
                // equals ProjectID; a null ProjectID is compared as "".
                foreach (var candidate in ProjectXml.SelectNodes(".//project")!)
                {
                    if (candidate is XmlElement projectElem && projectElem.GetAttributeNode("identifier")?.Value == (ProjectID ?? ""))
                    {
                        projectNode = projectElem;
                        break;
                    }
                }
                if (projectNode != null)
                {
                    string? firstFound = null;
                    string? englishFound = null;

                    // Matches every descendant with this element name, in document order. An exact
                    // language match returns at once. Otherwise the first "en" element is kept,
                    // and the first element not taken as English becomes firstFound; this includes
                    // one with no xml:lang, for which GetAttribute gives "". After the loop,
                    // English wins over firstFound, then "". Example: de, en, fr asked for "fr"
                    // returns fr, and asked for "it" returns the en text.
                    var childNodes = projectNode.SelectNodes($".//{elementName}");
                    foreach (var childNode in childNodes)
                    {
                        if (childNode is XmlElement elem)
                        {
                            var langCode = elem.GetAttribute("xml:lang");
                            if (langCode?.Equals(twoCharLanguageCode) == true)
                            {
                                return Result(elem);
                            }
                            if (langCode?.Equals("en") == true && englishFound == null)
                            {
                                // remember it, but our caller might want an exact match if it exists.
                                englishFound = Result(elem);
                            }
                            else if (firstFound == null) // we don't have an english match, but we might have something to show even if not the desired language
                            {
                                firstFound = Result(elem);
                            }
                        }
                    }
                    // not found? do fallbacks.
                    if (englishFound == null)
                    {
                        if (firstFound == null) // still not found?
                        {
                            return "";
                        }
                        else // first_found != null
                        {
                            return firstFound; // return whatever we ended up with
                        }
                    }    
                    return englishFound; // return on assumption 'en' is the desired result
                }
                return "";
            }
            // helpers to search by key in XMLProject.project.name and XMLProject.project.body
            string IProject.GetName(string twoCharLanguageCode)
            {
                return GetElement(elementName: "name", twoCharLanguageCode, EGetElementResult.innerText);
            }
            string IProject.GetAbstract(string twoCharLanguageCode, bool returnInnerXmlNotInnerText)
            {
                return GetElement(elementName: "body", twoCharLanguageCode, returnInnerXmlNotInnerText ? EGetElementResult.innerXml : EGetElementResult.innerText);
            }
            /// <summary>
            /// Turns \r\n, lone \r and \n into single spaces, then makes one pass that replaces
            /// each pair of spaces with one. The pass does not repeat, so four spaces become two.
            /// Example: "a\n\nb" becomes "a  b", then "a b".
            /// </summary>
            static string LineBreakFiltered(string s)
            {
                // There are three different types of line endings: \r\n, \r, and \n.
                // First, replace any occurrences of \r\n with a single space.
                s = s.Replace("\r\n", " ");

                // Second, replace any remaining occurrences of \r with a single space.
                s = s.Replace("\r", " ");

                // Finally, replace any remaining occurrences of \n with a single space.
                s = s.Replace("\n", " ");

                // replace any occurrences of two spaces with one space
                s = s.Replace("  ", " ");

                return s;
            }
        }
        /// <summary>
        /// Wraps a tree node without copying it, so later changes to the node show through.
        /// </summary>
        private class CategoryNode : ICategoryNode
        {
            private readonly CategoryTreeNode _node;
            private readonly bool _fabricChoiceShouldBeEmpty;
            internal XmlDocument? ProjectXml { get; init; }
            public CategoryNode(CategoryTreeNode node, XmlDocument? projectXml, bool fabricChoiceShouldBeEmpty)
            {
                _node = node;
                ProjectXml = projectXml;
                _fabricChoiceShouldBeEmpty = fabricChoiceShouldBeEmpty;
            }
            string ICategoryNode.CategoryID => _node.categoryID;
            bool ICategoryNode.ContainsProjects => _node.lastLevel == true;
            /// <summary>
            /// Each read runs a full unfiltered walk of the descendants and builds every project
            /// just to count them.
            /// </summary>
            int ICategoryNode.TotalProjectCount => ((ICategoryNode)this).GetFilteredProjects(null).Count();
            IEnumerable<IProject> ICategoryNode.GetFilteredProjects(string fabricOrNull)
            {
                // An empty string and null both mean no fabric filter.
                fabricOrNull = fabricOrNull == "" ? null : fabricOrNull; // intentional, do not drift!

                var allowedFabrics = new Dictionary<string, ICollection<string>>();
                var strings = new List<string>();

                // Visits descendants only, not this node itself, in depth-first pre-order. For
                // each one with a projectID it records a copy of its fabrics. It keeps the id when
                // there is no filter, when its fabric list is null, or when the list holds the
                // fabric by exact, case-sensitive match. A project id seen twice is listed twice,
                // but both entries get the fabrics from its last visit.
                _node.RecursiveVisitor((node) =>
                {
                    if (!string.IsNullOrEmpty(node.projectID))
                    {
                        allowedFabrics[node.projectID] = node?.allowed_fabrics?.ToArray() ?? Enumerable.Empty<string>().ToArray();
                        // optionally filter projects by category, looking at allowed_fabrics
                        if (fabricOrNull == null || node.allowed_fabrics == null || node.allowed_fabrics.Any(x => fabricOrNull.Equals(x)))
                        {
                            strings.Add(node.projectID);
                        }
                    }
                });

                // convert to project collection
                return strings.Select(projectID =>
                {
                    // return a lazy access project object
                    return new CategoryProvider.Project() { ProjectID = projectID, ProjectXml = ProjectXml, AllowedFabrics = _fabricChoiceShouldBeEmpty ? Enumerable.Empty<string>().ToArray() : allowedFabrics[projectID] };
                });
            }
        }
    }
}
