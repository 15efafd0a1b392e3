using System;

namespace Rendario.SocketLibrary
{
	/// <summary>
	/// Contains information about exception that has happened during network operation.
	/// </summary>
	public class SocketExceptionArgs:EventArgs
	{
		#region Private
		private string _errorMessage;
		private int _errorCode;
		private string _exceptionType;
		#endregion
		#region Cstr
		public SocketExceptionArgs(int errorCode,string errorMessage,string exceptionType)
		{
			_errorCode = errorCode;
			_errorMessage = errorMessage;
			_exceptionType = exceptionType;
		}
		#endregion
		#region Properties
		/// <summary>
		/// Gets error message.
		/// </summary>
		public string ErrorMessage{get{return _errorMessage;}}
		/// <summary>
		/// Gets error code.
		/// </summary>
		public int ErrorCode{get{return _errorCode;}}
		/// <summary>
		/// Gets type of exception.
		/// </summary>
		public string ExceptionType{get{return _exceptionType;}}
		#endregion

	}
}
