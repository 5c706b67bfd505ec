namespace Lorsavo.MagicLens.MLC
{

    /// <summary>
    /// Describes an executable.
    /// </summary>
    public interface IExecutable
	{
        /// <summary>
        /// Process execution of this executable.
        /// </summary>
		void Execute();
    }

}
