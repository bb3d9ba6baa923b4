using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace AIKnowledgeBaseExtractor
{
    /// <summary>
    /// Reads one HTML file, strips non-content elements and attributes, compacts whitespace and
    /// writes the result beside the input as "&lt;name&gt;.content.html".
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("=== AI Knowledge Base Content Extractor ===");
            
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: ContentExtractor.exe <input.html>");
                return;
            }

            string inputFile = args[0];

            if (!File.Exists(inputFile))
            {
                Console.WriteLine("❌ Error: File not found.");
                return;
            }

            try
            {
                // Detect file encoding
                var encoding = DetectFileEncoding(inputFile);
                var html = File.ReadAllText(inputFile, encoding);
                
                Console.WriteLine($"Processing HTML content ({html.Length:N0} bytes)");

                // Create HTML document
                var doc = new HtmlDocument();
                // These options let HtmlAgilityPack repair unclosed and misnested tags, so the
                // tree walked below is well formed.
                doc.OptionFixNestedTags = true;
                doc.OptionAutoCloseOnEnd = true;
                doc.LoadHtml(html);

                // Extract only content-relevant parts
                Console.WriteLine("Extracting content-relevant elements...");
                RemoveNonContentNodes(doc.DocumentNode);

                // Clean attributes - remove all but essential ones
                CleanAttributes(doc.DocumentNode);

                // Get the cleaned HTML
                var cleanedHtml = doc.DocumentNode.OuterHtml;

                // Apply content minification and remove unnecessary whitespace
                Console.WriteLine("Applying content-focused minification...");
                var contentHtml = MinifyContent(cleanedHtml);

                // Write to output file with same encoding as input
                var outputFile = Path.Combine(
                    Path.GetDirectoryName(inputFile),
                    Path.GetFileNameWithoutExtension(inputFile) + ".content.html"
                );
                
                // The output uses the detected encoding. Encoding.UTF8 writes a BOM, so the output
                // starts with three BOM bytes even when the input had none, and those bytes count
                // in the size comparison below.
                File.WriteAllText(outputFile, contentHtml, encoding);

                // Get file sizes for comparison
                double originalSize = new FileInfo(inputFile).Length;
                // Sizes are doubles so the ratio below is not truncated by integer division.
                double contentSize = new FileInfo(outputFile).Length;
                
                // For example, an original of 1,000 bytes and a result of 250 bytes give (1 -
                // 0.25) * 100 = 75% and 750 bytes removed.
                var percentReduction = (1 - (contentSize / originalSize)) * 100;
                var bytesRemoved = originalSize - contentSize;
                
                Console.WriteLine("✅ Content extraction complete!");
                Console.WriteLine($"   Extracted content saved to: {outputFile}");
                Console.WriteLine($"   Original size: {originalSize:N0} bytes");
                Console.WriteLine($"   Content-only size: {contentSize:N0} bytes");
                Console.WriteLine($"   Reduction: {bytesRemoved:N0} bytes ({percentReduction:F2}%)");
            }
            catch (Exception ex)
            {
                // All failures end up here and are only printed, so the process still exits with
                // code 0.
                Console.WriteLine($"❌ Error processing file: {ex.Message}");
                Console.WriteLine("Stack trace: " + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Removes nodes not relevant for document content (scripts, styles, etc.)
        /// </summary>
        static void RemoveNonContentNodes(HtmlNode node)
        {
            // HTML tags that do not convey content
            string[] nonContentTags = { 
                "script", "style", "noscript", "iframe", "object", "embed",
                "audio", "video", "canvas", "svg", "math",
                "head", "meta", "link", "base",
                "form", "input", "button", "select", "option", "textarea",
                "nav", "footer", "header", "aside"
            };

            // Collect all nodes to remove (can't remove during enumeration)
            var nodesToRemove = new List<HtmlNode>();

            // First identify non-content nodes recursively
            foreach (var child in node.ChildNodes)
            {
                // A matching element is queued with its whole subtree and never recursed into,
                // since its descendants go away with it. Tag names are compared in lower case.
                if (nonContentTags.Contains(child.Name.ToLower()))
                {
                    nodesToRemove.Add(child);
                }
                else
                {
                    RemoveNonContentNodes(child);
                }
            }

            // Then remove them
            foreach (var nodeToRemove in nodesToRemove)
            {
                // Removal is deferred until enumeration of ChildNodes has finished, because
                // removing a node changes that collection.
                nodeToRemove.Remove();
            }
        }
        
        /// <summary>
        /// Cleans attributes, keeping only essential ones for content understanding
        /// </summary>
        static void CleanAttributes(HtmlNode node)
        {
            // Attributes that help with content understanding
            var importantAttributes = new Dictionary<string, string[]>
            {
                { "a", new[] { "href" } },
                { "img", new[] { "src", "alt" } },
                { "table", new[] { "border" } },
                { "th", new[] { "colspan", "rowspan" } },
                { "td", new[] { "colspan", "rowspan" } },
                { "ol", new[] { "type", "start" } },
                { "li", new[] { "value" } }
            };

            // Common attributes to always preserve
            var commonAttributes = new[] { "id", "class" };

            // Only element nodes carry attributes. Text and comment nodes fall through to the
            // recursion below.
            if (node.NodeType == HtmlNodeType.Element)
            {
                // List of attributes to remove (can't remove during enumeration)
                var attributesToRemove = new List<HtmlAttribute>();
                
                foreach (var attr in node.Attributes)
                {
                    bool keepAttribute = false;
                    
                    // Keep common attributes
                    if (commonAttributes.Contains(attr.Name.ToLower()))
                    {
                        keepAttribute = true;
                    }
                    
                    // Keep important attributes for specific tags
                    if (importantAttributes.ContainsKey(node.Name.ToLower()))
                    {
                        // An attribute survives if it is in the common list or in the list for
                        // this tag. For example, an "href" on an "a" element is kept, but an
                        // "href" on a "div" is removed.
                        if (importantAttributes[node.Name.ToLower()].Contains(attr.Name.ToLower()))
                        {
                            keepAttribute = true;
                        }
                    }
                    
                    if (!keepAttribute)
                    {
                        attributesToRemove.Add(attr);
                    }
                }
                
                // Remove non-essential attributes
                foreach (var attrToRemove in attributesToRemove)
                {
                    // Removal waits until the loop over node.Attributes has finished, so that
                    // collection is not changed while it is enumerated.
                    node.Attributes.Remove(attrToRemove);
                }
            }

            // Process all child nodes recursively
            foreach (var child in node.ChildNodes)
            {
                // The recursion goes one level per nesting depth, so a very deeply nested page
                // means an equally deep call stack.
                CleanAttributes(child);
            }
        }
        
        /// <summary>
        /// Optimizes content by removing unnecessary whitespace and content-irrelevant formatting
        /// </summary>
        static string MinifyContent(string html)
        {
            if (string.IsNullOrWhiteSpace(html))
                return html;
                
            // The order of these steps matters. Whitespace between tags is collapsed before the
            // empty-element patterns run, so "<p>\n</p>" has become "<p></p>" by then. Those
            // patterns only match bare tags, so a "div" that kept an id or class is not removed
            // even when empty.
            try
            {
                // Remove whitespace between tags
                html = Regex.Replace(html, @">\s+<", "><");
                
                // Replace newlines and tabs with a single space
                html = Regex.Replace(html, @"[\r\n\t ]+", " ");
                
                // Remove multiple spaces
                html = Regex.Replace(html, @" +", " ");
                
                // Normalize spaces after punctuation marks within text
                html = Regex.Replace(html, @"(\.|,|;|:)\s+", "$1 ");
                
                // Remove empty paragraphs
                html = Regex.Replace(html, @"<p>\s*</p>", "");
                
                // Remove empty divs
                html = Regex.Replace(html, @"<div>\s*</div>", "");
                
                // Remove empty spans
                html = Regex.Replace(html, @"<span>\s*</span>", "");
                
                return html.Trim();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Warning: Error during content minification: {ex.Message}");
                // The string returned here holds whatever replacements succeeded before the
                // failure.
                return html;
            }
        }
        
        /// <summary>
        /// Detects the encoding of a text file
        /// </summary>
        static Encoding DetectFileEncoding(string filePath)
        {
            byte[] bom = new byte[4];
            using (var file = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // A file shorter than four bytes leaves the unread positions at zero, so the
                // longer BOM patterns cannot match on leftover data.
                file.Read(bom, 0, 4);
            }

            // Check for BOM (Byte Order Mark)
            if (bom[0] == 0xFF && bom[1] == 0xFE && bom[2] == 0x00 && bom[3] == 0x00) 
                return Encoding.UTF32;  // UTF-32LE
            // The UTF-32LE check above must stay first, because its first two bytes FF FE are also
            // the UTF-16LE mark and would otherwise match here.
            if (bom[0] == 0xFF && bom[1] == 0xFE) return Encoding.Unicode;  // UTF-16LE
            if (bom[0] == 0xFE && bom[1] == 0xFF) return Encoding.BigEndianUnicode;  // UTF-16BE
            if (bom[0] == 0xEF && bom[1] == 0xBB && bom[2] == 0xBF) return Encoding.UTF8;  // UTF-8 with BOM
            // Big-endian UTF-32 starts with two zero bytes, so it cannot clash with the checks
            // above.
            if (bom[0] == 0x00 && bom[1] == 0x00 && bom[2] == 0xFE && bom[3] == 0xFF) 
                return new UTF32Encoding(true, true);  // UTF-32BE

            // Default to UTF-8 if no BOM is detected
            return Encoding.UTF8;
        }
    }
}
