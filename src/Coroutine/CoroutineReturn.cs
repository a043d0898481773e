/*
 * Base for values a routine yields to wait on; both flags are virtual so subclasses can compute
 * them.
 */
namespace Assets.Scripts.Coroutine {
	public abstract class CoroutineReturn
	{
		public virtual bool finished { get; set; }
		public virtual bool cancel { get; set; }
	}
}
