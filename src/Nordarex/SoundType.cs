/*
 * Lists three sound kinds: Regular, OneShot and BGM.
 */
namespace Nordarex
{
	public enum SoundType
	{
		Regular,
		OneShot,
		BGM
	}
}
