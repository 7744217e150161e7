// Stand-in for Farseer's joints namespace: the game names it in a using directive but uses no joint.
namespace FarseerPhysics.Dynamics.Joints
{
	internal static class JointsUnused
	{
	}
}
