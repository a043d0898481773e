/*
 * Reads typed settings from an XML text asset loaded through Unity Resources. Every getter goes
 * through GetString, which on its first call parses the asset into a static XPath document and
 * navigator that all later lookups share, puts the root element in front of the path, and returns
 * the text of the first matching node. GetInt and GetFloat parse that text with the invariant
 * culture and log and return -1 when parsing throws. GetBool compares the text with the exact
 * lowercase "true".
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using UnityEngine;

/**
 * Abstraction for using XML
 */

namespace Assets.Scripts.Application {
    public class Config {
        private const string CONFIG_PATH = "Application/config";
        private const string PREFIX = "config/";

        private static XPathDocument doc;
        private static XPathNavigator nav;

        /// <summary>
        /// Gets an integer config property.
        /// </summary>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public static int GetInt(string xPath){
            string prop = GetString(xPath);
            // -1 is what comes back when parsing throws, and that includes a null from GetString
            // for a bad path. A setting that really is -1 therefore looks the same as a failure.
            int result = -1;
            try{
                result = int.Parse(prop, CultureInfo.InvariantCulture);
            } catch (Exception e){
                Debug.Log("Unable to parse integer from given XML path - " + e.Message);
            }

            return result;
        }

        /// <summary>
        /// Gets a float config property.
        /// </summary>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public static float GetFloat(string xPath){
            string prop = GetString(xPath);
            float result = -1;
            try{
                result = float.Parse(prop, CultureInfo.InvariantCulture);
            } catch (Exception e){
                Debug.Log("Unable to parse float from given XML path - " + e.Message);
            }

            return result;
        }

        /// <summary>
        /// Gets a bool config property.
        /// </summary>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public static bool GetBool(string xPath){
            // The comparison is case-sensitive, so "True" or "1" in the XML gives false.
            return GetString(xPath).Equals("true");
        }

        /// <summary>
        /// Gets a string config property.
        /// </summary>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public static string GetString(string xPath){
            // Callers pass paths relative to the root element, so
            // "application/extra_prepending_stack_frames" becomes
            // "config/application/extra_prepending_stack_frames".
            xPath = PREFIX + xPath;
            // doc and nav are static, so the asset is parsed once and reused by every later call.
            if (doc == null){
                TextAsset config = Resources.Load(CONFIG_PATH) as TextAsset;
                if (config == null){
                    // doc stays null when this throws, so the next call tries to load the asset
                    // again.
                    throw new NullReferenceException("Unable to load " + CONFIG_PATH);
                }

                // DTDs are ignored and no resolver is set, so the parser fetches no external
                // resources.
                XmlReaderSettings settings = new XmlReaderSettings {
                    DtdProcessing = DtdProcessing.Ignore,
                    XmlResolver = null
                };
                doc = new XPathDocument(XmlReader.Create(new MemoryStream(config.bytes), settings));
                nav = doc.CreateNavigator();
            }

            XPathExpression exp = nav.Compile(xPath);
            XPathNodeIterator nodes = nav.Select(exp);

            // MoveNext moves to the first match. CurrentPosition stays 0 when nothing matched, and
            // then the error branch returns null. Any matches after the first are ignored.
            nodes.MoveNext();
            if (nodes.CurrentPosition == 0 || nodes.Current == null || nodes.Current.Value == null){
                Debug.LogError("Invalid xPath to XML config file: '" + xPath + "'");
                return null;
            }

            // For an element, Value is the joined text of all its descendant text nodes.
            return nodes.Current.Value;
        }
    }
}
