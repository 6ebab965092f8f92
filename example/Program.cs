/*
 * Loads the scene, then runs each standard-input line as a command until input ends.
 */
using System;

public static class Program
{
    public static void Main()
    {
        GameScene scene = GameScene.Load();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            scene.Command(line);
        }
    }
}
