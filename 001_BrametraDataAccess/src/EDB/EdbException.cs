namespace Brametra.DataAccess.EDB
{
	using Common;

	/// <summary>
	/// Wraps a numeric engine error code; the text is built each time Message is read.
	/// </summary>
	internal class EdbException : BrametraException
	{
		private uint errorCode_;
		private string message_;

		public EdbException(uint errorCode) 
		{
			errorCode_ = errorCode;
		}

		public uint ErrorCode
		{
			get
			{
				return errorCode_;
			}
		}

		public override string Message
		{
			get
			{
				// Codes with bit 0x20000000 clear are treated as system codes and get the Windows
				// message text for that number appended.
				if (IsSystemError())
				{
					message_ = string.Format("Error {0} occured: {1}", errorCode_, new System.ComponentModel.Win32Exception((int)errorCode_).Message);
				}
				else
				{
					message_ = string.Format("Error {0} occured.", errorCode_);
				}
				return message_;
			}
		}

		private bool IsSystemError()
		{
			return !IsApplicationError();
		}

		private bool IsApplicationError()
		{
			// Bit 29 set marks an application-defined code, which has no system message to look
			// up.
			return ((errorCode_ & 0x20000000) != 0);
		}
	}
}
