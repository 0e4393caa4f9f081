/*
 * Gives every test class an in-process host with a started game, a player and an enemy. Helpers
 * send text commands, find scene objects by name prefix, read a state machine's state and run the
 * example as a separate process. Parallelization is off for the whole assembly, so tests run one
 * at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Example;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The plug-in loaded once per process, as in the game, with a fresh scene for each test and no crits.</summary>
    public abstract class Game
    {
        protected readonly Host host;

        /// <summary>
        /// xUnit builds a new instance per test, so every test starts its own game. Crit is zeroed
        /// and stats are recomputed so that damage checks are exact.
        /// </summary>
        protected Game()
        {
            host = Host.Load(false, null);
            host.StartGame();
            foreach (CharacterBody body in new[] { host.player, host.enemy })
            {
                body.baseCrit = 0f;
                body.RecalculateStats();
            }
        }

        protected CharacterBody player => host.player;
        protected CharacterBody enemy => host.enemy;
        /// <summary>
        /// Returns the health lost during act; a heal gives a negative number.
        /// </summary>
        protected float EnemyLost(Action act)
        {
            float before = enemy.healthComponent.health;
            act();
            return before - enemy.healthComponent.health;
        }

        /// <summary>
        /// Each action is one host command. Only the last command's output is returned, or null
        /// when no action is given.
        /// </summary>
        protected string Run(params string[] actions)
        {
            string line = null;
            foreach (string action in actions) line = host.Run(action);
            return line;
        }

        protected GameObject[] Live(string prefix) => Loop.SceneObjects.Where(o => o.name.StartsWith(prefix)).ToArray();

        protected static string State(CharacterBody body, string machine) => EntityStateMachine.FindByCustomName(body.gameObject, machine).state?.GetType().Name;

        /// <summary>Starts the example as its own process in a folder of its own, as a user would.</summary>
        protected static string Start(string folder, params string[] args)
        {
            // Runs the assembly that holds Host with dotnet, so its arguments are the same
            // commands and flags the tests use. A nonzero exit fails the test with the error
            // output as the message.
            var info = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(typeof(Host).Assembly.Location);
            foreach (string arg in args) info.ArgumentList.Add(arg);
            using Process process = Process.Start(info);
            string output = process.StandardOutput.ReadToEnd();
            string errors = process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, errors);
            return output;
        }

        protected static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "bomber-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
