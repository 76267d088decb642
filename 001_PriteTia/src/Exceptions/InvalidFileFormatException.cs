using System;

namespace PriteTia.Exceptions
{
    /// <summary>
    /// A picked photo that is not a JPEG or PNG image.
    /// </summary>
    public class InvalidFileFormatException : Exception
    {
    }
}
