using System;

namespace TorraNor.Drawing
{
	/// <summary>
	/// Precondition checks that throw the matching exception when a condition is false.
	/// </summary>
	internal static class Check
	{
		/// <summary>
		/// Throws an <see cref="InvalidOperationException"/> if the condition is false.
		/// </summary>
		public static void Operation(bool condition)
		{
			if (!condition)
				throw new InvalidOperationException();
		}

		/// <summary>
		/// Throws an <see cref="InvalidOperationException"/> with a message if the condition is false.
		/// </summary>
		public static void Operation(bool condition, string message)
		{
			if (!condition)
				throw new InvalidOperationException(message);
		}

		/// <summary>
		/// Throws an <see cref="ArgumentException"/> if the condition is false.
		/// </summary>
		/// <param name="condition">The condition that must hold.</param>
		/// <param name="paramNameOrMessage">The callers pass either a parameter name ("index") or
		/// a message (a text with spaces); a single word is taken as the parameter name.</param>
		public static void Argument(bool condition, string paramNameOrMessage)
		{
			if (condition)
				return;
			// A text with no space counts as a parameter name and gets a stock message. So a
			// one-word message ends up as ParamName instead of Message.
			if (paramNameOrMessage != null && paramNameOrMessage.IndexOf(' ') < 0)
				throw new ArgumentException("The argument value is not valid.", paramNameOrMessage);
			// Text with a space is used as the message. A null text also lands here and gives the
			// exception's default message.
			throw new ArgumentException(paramNameOrMessage);
		}

		/// <summary>
		/// Throws an <see cref="ArgumentException"/> for the named parameter if the condition is false.
		/// </summary>
		public static void Argument(bool condition, string paramName, string message)
		{
			if (!condition)
				throw new ArgumentException(message, paramName);
		}

		/// <summary>
		/// Throws an <see cref="ArgumentNullException"/> if the value is null.
		/// </summary>
		public static void ArgumentNotNull(object value, string paramName)
		{
			if (value == null)
				throw new ArgumentNullException(paramName);
		}

		/// <summary>
		/// Throws an <see cref="ArgumentNullException"/> with a message if the value is null.
		/// </summary>
		public static void ArgumentNotNull(object value, string paramName, string message)
		{
			if (value == null)
				throw new ArgumentNullException(paramName, message);
		}
	}
}
