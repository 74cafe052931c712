// A stand-in for the name creation service of Visual Studio's forms designer host: new components
// are named after their type, "rectangleShape1", "rectangleShape2", ... Not part of the library.

using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;

namespace TorraNor.Drawing.Example
{
	/// <summary>
	/// Names new components after their type with the first number not yet in use.
	/// </summary>
	public class NameCreationService : INameCreationService
	{
		public string CreateName(IContainer container, Type dataType)
		{
			string baseName = char.ToLowerInvariant(dataType.Name[0]) + dataType.Name.Substring(1);
			int i = 1;
			while (container != null && container.Components[baseName + i] != null)
				i++;
			return baseName + i;
		}

		public bool IsValidName(string name)
		{
			if (string.IsNullOrEmpty(name) || !(char.IsLetter(name[0]) || name[0] == '_'))
				return false;
			foreach (char c in name)
			{
				if (!(char.IsLetterOrDigit(c) || c == '_'))
					return false;
			}
			return true;
		}

		public void ValidateName(string name)
		{
			if (!IsValidName(name))
				throw new ArgumentException("'" + name + "' is not a valid name.");
		}
	}
}
