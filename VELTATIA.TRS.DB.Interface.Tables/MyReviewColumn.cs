/*
 * Column names for review rows declared with System.String, which is the same type as the string
 * keyword used elsewhere.
 */
using System;

namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class MyReviewColumn
    {
        public const String ReviewKey = "ReviewKey";
        public const String UserKey = "UserKey";
        public const String NodeKey = "NodeKey";
        public const String ProductKey = "ProductKey";
        public const String FromUser = "FromUser";
        public const String Comments = "Comments";
    }
}
