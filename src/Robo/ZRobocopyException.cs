using System;

namespace De.Selveria.ZRobocopy.Robo
{
	/// <summary>
	/// Excepton type of Robocopy
	/// </summary>
	[Serializable]
	public class ZRobocopyException : Exception
	{
		/// <inheritdoc />
		public ZRobocopyException( string message ) : base( message )
		{
		}
		/// <inheritdoc />
		public ZRobocopyException( string message, Exception innerException ) : base( message, innerException )
		{
		}

		/// <inheritdoc />
		public ZRobocopyException()
		{
		}
	}
}
