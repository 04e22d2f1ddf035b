// Stand-in for UnityEngine.Display: one 1920x1080 display.
namespace UnityEngine
{
    public class Display
    {
        public static Display main { get; } = new Display();

        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }
}
