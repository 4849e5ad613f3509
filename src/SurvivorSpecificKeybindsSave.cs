/*
 * Converts the per-body map dictionary to and from an XML document. The document has a
 * SurvivorSpecificKeybinds root holding one SurvivorSpecificKeybindsSlot per body, and each slot
 * has a BodyName plus the Rewired XML text of its keyboard, mouse and joystick maps. FromXml
 * returns null on any exception, which the loader treats as no data.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SurvivorSpecificKeybinds
{
    public class SurvivorSpecificKeybindsSave
    {
        public Dictionary<string, SurvivorSpecificKeybindsData> keyValuePairs = new Dictionary<string, SurvivorSpecificKeybindsData>();
        public XDocument ToXml()
        {
            XElement xSurvivorSpecificKeybinds = new XElement("SurvivorSpecificKeybinds");
            if (keyValuePairs != null)
            {
                foreach (var survivor in keyValuePairs)
                {
                    XElement xSlot = new XElement("SurvivorSpecificKeybindsSlot");
                    xSurvivorSpecificKeybinds.Add(xSlot);
                    // Map XML is stored as element text. XElement escapes its markup on the way
                    // out, and FromXml gets the text back unescaped through Value.
                    XElement bodyName = new XElement("BodyName", survivor.Key);
                    xSlot.Add(bodyName);
                    SurvivorSpecificKeybindsData data = survivor.Value;
                    // ToXmlString is called on each map, so every entry must hold all three maps;
                    // a null map throws here.
                    XElement keyboardMap = new XElement("KeyboardMap", data.keyboardMap.ToXmlString());
                    xSlot.Add(keyboardMap);
                    XElement mouseMap = new XElement("MouseMap", data.mouseMap.ToXmlString());
                    xSlot.Add(mouseMap);
                    XElement joystickMap = new XElement("JoystickMap", data.joystickMap.ToXmlString());
                    xSlot.Add(joystickMap);
                }
            }
            return new XDocument(xSurvivorSpecificKeybinds);
        }
        public static SurvivorSpecificKeybindsSave FromXml(XDocument xDocument)
        {
            try
            {
                SurvivorSpecificKeybindsSave result = new SurvivorSpecificKeybindsSave();
                XElement xSurvivorSpecificKeybinds = xDocument.Root;
                // A document without a root gives an empty save rather than null.
                if (xSurvivorSpecificKeybinds == null) return result;
                foreach (var slot in xSurvivorSpecificKeybinds.Elements("SurvivorSpecificKeybindsSlot"))
                {
                    XElement xBodyName = slot.Element("BodyName");
                    // A missing BodyName leaves the name null. Dictionary.Add then throws on the
                    // null key, so the whole document yields null.
                    string bodyName = null;
                    SurvivorSpecificKeybindsData data = new SurvivorSpecificKeybindsData();
                    if (xBodyName != null)
                        bodyName = xBodyName.Value;
                    data.bodyName = bodyName;
                    XElement xKeyboardMap = slot.Element("KeyboardMap");
                    string xKeyboardMaptxt = null;
                    if (xKeyboardMap != null)
                        xKeyboardMaptxt = xKeyboardMap.Value;
                    // The as cast gives null when the created map is not a KeyboardMap.
                    data.keyboardMap = Rewired.ControllerMap.CreateFromXml(Rewired.ControllerType.Keyboard, xKeyboardMaptxt) as Rewired.KeyboardMap;
                    XElement xMouseMap = slot.Element("MouseMap");
                    string xMouseMaptxt = null;
                    if (xMouseMap != null)
                        xMouseMaptxt = xMouseMap.Value;
                    data.mouseMap = Rewired.ControllerMap.CreateFromXml(Rewired.ControllerType.Mouse, xMouseMaptxt) as Rewired.MouseMap;
                    XElement xJoystickMap = slot.Element("JoystickMap");
                    string xJoystickMaptxt = null;
                    if (xJoystickMap != null)
                        xJoystickMaptxt = xJoystickMap.Value;
                    data.joystickMap = Rewired.ControllerMap.CreateFromXml(Rewired.ControllerType.Joystick, xJoystickMaptxt) as Rewired.JoystickMap;
                    // Add throws on a second slot with the same body name. A duplicate therefore
                    // makes the whole result null instead of keeping one of the two entries.
                    result.keyValuePairs.Add(bodyName, data);
                }
                return result;
            }
            catch (Exception ex)
            {
                SurvivorSpecificKeybindsPlugin.instance.Logger.LogError(ex);
                return null;
            }
        }
    }
}
