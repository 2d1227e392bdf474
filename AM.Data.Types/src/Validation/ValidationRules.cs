/*
 * Checks an archive path in order and returns at the first failure with a message. Only a path
 * that passes every check gets IsValid true, since the default result starts false.
 */
using System.IO;

namespace BraviDor.Data.Validation
{
    public class ValidationRules
    {

        public static ValidationResult ValidatePath(string path)
        {
            ValidationResult valResult = new ValidationResult();
            if (string.IsNullOrEmpty(path))
            {
                valResult.ValidationMessage = "Archive location cannot be empty";
                return valResult;
            }
            // A path naming an existing directory is rejected, so the path must not be an existing
            // folder.
            if (Directory.Exists(path))
            {
                valResult.ValidationMessage = "The specified path is not full";
                return valResult;
            }
            // A relative path such as "archive\data.zip" has no root and fails here;
            // "C:\archive\data.zip" passes with root "C:\".
            if (string.IsNullOrEmpty(Path.GetPathRoot(path)))
            {
                valResult.ValidationMessage = "Path is not in correct format";
                return valResult;
            }
            // Any exception from GetDirectoryName is reported as a format problem.
            try
            {
                if (string.IsNullOrEmpty(Path.GetDirectoryName(path)))
                {
                    valResult.ValidationMessage = "Part of the specified path does not exist";
                    return valResult;
                }
            }
            catch
            {
                valResult.ValidationMessage = "Path is not in correct format";
                return valResult;
            }
            return new ValidationResult(true);
        }
    }
}
