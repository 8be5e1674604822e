using UnityEngine;
using System;

// The start: plays the host's part of the engine. Registers and loads scene 0, then runs frames from standard
// input: each line lists the keys held (Input System key names), optionally ending xN to hold them N frames,
// and is answered by one screen line. The game's own log goes to standard error.
public static class Program
{
    public static void Main()
    {
        Host.Scenes[0] = Scene0.Build;
        Host.Load(0);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] keys = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int frames = 1;
            if (keys.Length > 0 && keys[^1].StartsWith("x") && int.TryParse(keys[^1].Substring(1), out frames))
            {
                keys = keys[..^1];
            }
            for (int i = 0; i < Math.Max(frames, 1); i++)
            {
                Host.Frame(keys);
            }
            Console.WriteLine($"frame {Time.frameCount} | pos {Scene0.Player.transform.position} | {string.Join(" | ", Host.Labels)}"
                + $" | bar {Scene0.EnergyBarMask.fillAmount:0.00} | light {Scene0.GlobalLight.intensity} | shown {(Scene0.Capsule.activeSelf ? "capsule" : "mesh")}");
        }
    }
}
