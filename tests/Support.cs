/*
 * Base class for the toolbox tests. Each instance gets its own temporary data folder, points the
 * persistent data path at it before starting the toolbox, and on dispose resets the engine and
 * deletes the folder. Run, Frames and Until advance the engine step by step rather than blocking,
 * so tasks and conditions that depend on frames can finish, and a wait that gives up becomes an
 * assertion failure. Parallel runs are disabled for the whole assembly, since the engine and the
 * persistent data path are static.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Galnefen;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galnefen.Tests
{
    /// <summary>Starts the toolbox through the host in a fresh world with saves under a temporary folder.</summary>
    public abstract class ToolboxTest : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance keeps each test's saves apart; the folder exists only once
        /// something has been saved.
        /// </summary>
        protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "galnefen-tests-" + Guid.NewGuid().ToString("N"));
        protected GalnefenToolbox toolbox;

        protected GalnefenToolbox StartToolbox()
        {
            Application.persistentDataPath = dataPath;
            toolbox = ToolboxHost.Start();
            Assert.True(Engine.RunUntil(() => toolbox.isReady));
            return toolbox;
        }

        protected static T Run<T>(Task<T> task)
        {
            Assert.True(Engine.RunUntil(() => task.IsCompleted), "the task did not finish");
            // GetResult rethrows the task's own exception rather than wrapping it in an
            // AggregateException.
            return task.GetAwaiter().GetResult();
        }

        protected static void Run(Task task)
        {
            Assert.True(Engine.RunUntil(() => task.IsCompleted), "the task did not finish");
            task.GetAwaiter().GetResult();
        }

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Engine.Step();
        }

        protected static void Until(Func<bool> condition) => Assert.True(Engine.RunUntil(condition), "the condition never held");

        /// <summary>Sets a serialized field as the inspector would.</summary>
        protected static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

        protected static T Add<T>(Component parent, string name) where T : Component
        {
            var child = new GameObject(name).AddComponent<T>();
            // With a null parent, the new object stays at the scene root.
            if (parent != null) child.transform.SetParent(parent.transform);
            return child;
        }

        public void Dispose()
        {
            Engine.Reset();
            // Deleted recursively, and skipped when nothing was ever written.
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }
    }
}
