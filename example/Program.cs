// The host's start: builds the scene, lets it start up, then reads typed commands until quit.
using System;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        Scene scene = Scene.Load();
        scene.Run(2f);
        Console.WriteLine("Type commands (help for the list).");
        string line;
        while ((line = Console.ReadLine()) != null && scene.Command(line, Console.Out))
        {
        }
        Host.Quit();
    }
}
