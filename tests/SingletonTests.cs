/*
 * Adds two instances of one singleton type in the same frame, then checks that the later one is
 * destroyed and that the first one stays as Instance even after it is deactivated.
 */
using UnityEngine;
using Xunit;

/// <summary>The game's singleton base: one live instance per type.</summary>
public class SingletonTests
{
    class Manager : SingletonMonoBehaviour<Manager> { }

    [Fact]
    public void ASecondInstanceIsDestroyedAndTheFirstStays()
    {
        TestScenes.ResetEngine();
        Manager first = new GameObject("first").AddComponent<Manager>();
        Manager second = new GameObject("second").AddComponent<Manager>();
        Engine.Frame();
        first.gameObject.SetActive(false);

        Assert.True(second == null);
        Assert.Same(first, Manager.Instance);
    }
}
