/*
 * Drives the game from the console. Game.Start loads the saves folder, and its returned local user
 * is kept for reading the live keyboard bindings, body and profile. Each input line is then split
 * into words and sent, by its first word, to one of Game's calls. After settings and click, the
 * survivor row is printed. A blank line does nothing, and quit or the end of input stops the loop.
 */
using System;
using System.Linq;
using SurvivorSpecificKeybinds.Example;

// The example host: starts the game on a saves folder (first argument, else ./saves) with the plugin
// loaded, then reads a player's commands from standard input, one a line.
var localUser = Game.Start(args.Length > 0 ? args[0] : "saves");
Console.WriteLine("commands: settings | click <body> | bind <action> <key> | keys | body [<body>] | save | run | quit");

// A portrait counts as selected when its image colour equals its selectedColor, and it is printed
// in brackets, for example "[DefaultDefaultDefault] CommandoBody HuntressBody MageBody". The
// hidden check comes first, because during a run the row's portraits are not listed.
void PrintRow()
{
    var portraits = Game.Portraits;
    if (!Game.Row.gameObject.activeSelf) Console.WriteLine("survivor row: hidden during a run");
    else if (portraits.Count == 0) Console.WriteLine("survivor row: no portraits");
    else Console.WriteLine("survivor row: " + string.Join(" ", portraits.Select(portrait => portrait.rawImage.color.Equals(portrait.selectedColor) ? "[" + portrait.bodyName + "]" : portrait.bodyName)));
}

string line;
// ReadLine gives null at the end of input, which ends the loop just as quit does.
while ((line = Console.ReadLine()) != null)
{
    // Removing empty entries makes repeated spaces harmless. A blank line yields no words, so
    // command is null and no branch answers it.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var command = words.FirstOrDefault();
    if (command == "quit") break;
    if (command == "settings")
    {
        Game.OpenSettings();
        PrintRow();
    }
    else if (command == "click" && words.Length == 2 && Game.panel)
    {
        // This branch needs an opened panel, so click before settings falls through to the
        // unknown-command message with its hint. Click returns false when no portrait has the
        // given body name.
        if (Game.Click(words[1])) PrintRow();
        else Console.WriteLine("no portrait for " + words[1]);
    }
    else if (command == "bind" && words.Length == 3)
    {
        Game.Bind(words[1], words[2]);
        Console.WriteLine(words[1] + " bound to " + words[2]);
    }
    else if (command == "keys")
        Console.WriteLine("keys: " + string.Join(" ", localUser.inputPlayer.keyboardMap.bindings.Select(binding => binding.Key + "=" + binding.Value)));
    else if (command == "body" && words.Length <= 2)
        Console.WriteLine(Game.SetBody(words.ElementAtOrDefault(1)) ? "body: " + (localUser.cachedBody ? localUser.cachedBody.name : "none") : "no survivor " + words[1]);
    else if (command == "save")
    {
        // Blocking is true, so the file is written before "saved" is printed.
        Game.saveSystem.StartSave(localUser.userProfile, true);
        Console.WriteLine("saved " + localUser.userProfile.fileName);
    }
    else if (command == "run")
    {
        // A run hides the survivor row, so settings opened afterwards print it as hidden.
        Game.StartRun();
        Console.WriteLine("a run started");
    }
    else if (command != null)
        Console.WriteLine("unknown command: " + line + (command == "click" ? " (open the settings first)" : ""));
}
