/*
 * An exception raised with a message when credentials are rejected.
 */
using System;

namespace PocketInformantLib
{
	public class PIInvalidCredentials:Exception
	{
		public PIInvalidCredentials (string message):base (message)
		{
		}
	}
}
