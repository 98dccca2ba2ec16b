// Stands in for UnityEngine.Camera and Screen.
// Plain stand-in: nothing is rendered; the screen size comes from settings.
namespace UnityEngine
{
    /// <summary>A view into the scene; a ray from it goes straight ahead from its position.</summary>
    public class Camera : Behaviour
    {
        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(transform.position, transform.rotation * Vector3.forward);
        }
    }

    /// <summary>The device screen: settings SCREEN_WIDTH and SCREEN_HEIGHT, else a 1080 by 1920 phone.</summary>
    public static class Screen
    {
        public static int width => int.Parse(Engine.Setting("SCREEN_WIDTH", "1080"));

        public static int height => int.Parse(Engine.Setting("SCREEN_HEIGHT", "1920"));
    }
}
