/*
 * Argument guards that throw ArgumentNullException naming the parameter. They run at the top of
 * the public and provider methods, before any other work.
 */
using System;

namespace GoFig
{
    public static class Check
    {
        #region Public Static Classes

        public static class Args
        {
            #region Public Static Methods

            /// <summary>
            /// The class constraint keeps value types out, since a struct argument could never be
            /// null here.
            /// </summary>
            public static void IsNotNull<TArgument>(string argumentName, TArgument argumentValue)
                where TArgument : class
            {
                if (argumentValue == null)
                    throw new ArgumentNullException(argumentName);
            }

            /// <summary>
            /// An empty string is rejected as well, and it raises the same ArgumentNullException as
            /// null.
            /// </summary>
            public static void IsNotNullOrEmpty(string argumentName, string argumentValue)
            {
                if (string.IsNullOrEmpty(argumentValue))
                    throw new ArgumentNullException(argumentName);
            }

            #endregion
        }

        #endregion
    }
}
