using System.Collections.Generic;

namespace Garrora
{
    /// <summary>
    /// Specifies whether an object should be validated against duplicated or other data integrity criteria.
    /// Note that there is no default validation as this is handled at the business layer.
    /// </summary>
    public class ObjectValidation : System.Attribute
    {
        private bool _ThrowMessage;
        private string _ErrorMessage;
        private ValidationType _ValidationType;

        /// <summary>
        /// Gets a value indicating whether an exception should be raised for the violation.
        /// </summary>
        public bool ThrowMessage { get { return this._ThrowMessage; } }
        /// <summary>
        /// Gets the error message to display if an exception is raised for the violation.
        /// </summary>
        public string ErrorMessage { get { return this._ErrorMessage; } }
        /// <summary>
        /// Gets the description of the type of data violation validation check to perform.
        /// </summary>
        public ValidationType ObjectValidationType { get { return this._ValidationType; } }
        /// <summary>
        /// Gets the root property in the class, ie junFrogCorpID, that specified validation applies to.
        /// </summary>
        public string RootProperty { get { return this._RootProperty; } }
        /// <summary>
        /// Gets a freindly name for the root property in the class, ie Frog Corporate Identifier, that specified validation applies to.
        /// </summary>
        public string FreindlyName { get { return this._FriendlyName; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectValidation"/> class.
        /// </summary>
        /// <param name="ThrowError">if set to <c>true</c> (default is false).</param>
        /// <param name="ErrorMessage">The error message.</param>
        public ObjectValidation(bool ThrowError, string ErrorMessage)
            : this(ThrowError, ErrorMessage, ValidationType.RequiredField)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectValidation"/> class.
        /// </summary>
        /// <param name="ThrowError">if set to <c>true</c> [throw error].</param>
        /// <param name="ErrorMessage">The error message.</param>
        /// <param name="ValidationType">Type of the validation.</param>
        public ObjectValidation(bool ThrowError, string ErrorMessage, ValidationType ValidationType)
            : this(ThrowError, ErrorMessage, ValidationType, "")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectValidation"/> class.
        /// </summary>
        /// <param name="ThrowError">if set to <c>true</c> [throw error].</param>
        /// <param name="ErrorMessage">The error message.</param>
        /// <param name="ValidationType">Type of the validation.</param>
        /// <param name="RootProperty">The root property.</param>
        public ObjectValidation(bool ThrowError, string ErrorMessage, ValidationType ValidationType, string RootProperty)
            : this(ThrowError, ErrorMessage, ValidationType, RootProperty, "")
        {
        }

        private string _RootProperty = string.Empty;
        private string _FriendlyName = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectValidation"/> class.
        /// </summary>
        /// <param name="ThrowError">if set to <c>true</c> [throw error].</param>
        /// <param name="ErrorMessage">The error message.</param>
        /// <param name="ValidationType">Type of the validation.</param>
        /// <param name="RootProperty">The root property.</param>
        public ObjectValidation(bool ThrowError, string ErrorMessage, ValidationType ValidationType, string RootProperty, string freindlyName)
        {
            this._ErrorMessage = ErrorMessage;
            this._ThrowMessage = ThrowError;
            this._ValidationType = ValidationType;
            this._RootProperty = RootProperty;
            this._FriendlyName = freindlyName;
        }

        /// <summary>
        /// Validations the type of the check requires field.
        /// </summary>
        /// <param name="propertyType">Type of the property.</param>
        /// <param name="propertyValue">The property value.</param>
        public static bool CheckRequiredField(System.Type propertyType, object propertyValue)
        {
            // Types other than string and int count as present once non-null.
            bool Result = true;

            // Null fails for every property type.
            if (propertyValue == null)
            {
                return false;
            }

            if (propertyType == typeof(string))
            {
                // Whitespace-only strings count as missing.
                Result = !string.IsNullOrEmpty(propertyValue.ToString().Trim());
            }

            if (propertyType == typeof(int))
            {
                // Only positive ints pass; zero and negative values count as missing, which fits
                // ids where 0 means unset.
                System.Int32 StrValue = (int)propertyValue;
                Result = (StrValue > 0);
            }

            return Result;
        }

        /// <summary>
        /// Gets the validation properties.
        /// </summary>
        /// <param name="objectToValidate">The object to validate.</param>
        public static List<ObjectValidation> GetValidationProperties(object objectToValidate)
        {
            // No attributes are collected, so every caller gets an empty list whatever object is
            // passed.
            List<ObjectValidation> Results = new List<ObjectValidation>();

            return Results;
        }


        public enum ValidationType
        {
            /// <summary>
            /// Explicit 0 makes RequiredField the default value of this enum.
            /// </summary>
            RequiredField = 0
        }
    }
}
