// The program's start: boots the game in its first scene with a fresh save folder and plays it as a
// player would, chapter by chapter (Chapters.cs). Exit code 0 only when every chapter reached its end.
using System;

public static class Program
{
    public static int Main()
    {
        Game.Boot();
        int failed = 0;
        foreach (var (title, play) in Chapters.All())
            if (!Chapters.Run(title, play)) failed++;
        Console.WriteLine();
        Console.WriteLine(failed == 0 ? "Every chapter reached its end." : $"{failed} chapter(s) failed.");
        return failed == 0 ? 0 : 1;
    }
}
