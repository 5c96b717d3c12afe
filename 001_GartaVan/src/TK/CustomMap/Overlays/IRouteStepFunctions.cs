/*
 * Route step setters for distance and instructions, plus the travel modes Driving, Walking and
 * Any.
 */
namespace TK.CustomMap.Overlays
{
    public interface IRouteStepFunctions
    {
        void SetDistance(double distance);
        void SetInstructions(string instructions);
    }

    public enum TKRouteTravelMode
    {
        Driving,
        Walking,
        Any
    }

}
