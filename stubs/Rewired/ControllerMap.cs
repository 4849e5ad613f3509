// Stand-in for the Rewired input library (Rewired): a map holds its bindings, action name to key or
// element name, and reads and writes them as XML; a player holds the maps applied to it.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick }

    public abstract class ControllerMap
    {
        public readonly SortedDictionary<string, string> bindings = new SortedDictionary<string, string>();

        public string ToXmlString() => new XElement("ControllerMap", bindings.Select(binding => new XElement("ActionElementMap", new XAttribute("action", binding.Key), new XAttribute("element", binding.Value)))).ToString();

        public static ControllerMap CreateFromXml(ControllerType controllerType, string xml)
        {
            ControllerMap map = controllerType == ControllerType.Keyboard ? new KeyboardMap() : controllerType == ControllerType.Mouse ? (ControllerMap)new MouseMap() : new JoystickMap();
            foreach (var element in XElement.Parse(xml).Elements("ActionElementMap"))
                map.bindings[(string)element.Attribute("action")] = (string)element.Attribute("element");
            return map;
        }
    }

    public class KeyboardMap : ControllerMap { }
    public class MouseMap : ControllerMap { }
    public class JoystickMap : ControllerMap { }

    public class Player
    {
        public KeyboardMap keyboardMap;
        public MouseMap mouseMap;
        public JoystickMap joystickMap;
    }
}
