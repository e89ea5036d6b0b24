using System;
using UnityEngine;

// Starts the game and reads its commands from standard input, one a line, until the end or the quit button.
bool quit = false;
Application.quitting += () => quit = true;
Scene scene = Scene.Load();
string line;
while (!quit && (line = Console.ReadLine()) != null)
{
    try
    {
        Console.Write(scene.Run(line));
    }
    catch (Exception e)
    {
        Console.WriteLine(e.Message);
    }
}
