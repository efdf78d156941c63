/*
 * Plain data holder for a menu entry: a name resource key, an image URL and a view-model type.
 */
#region Using Directives

using System;

#endregion

namespace Elnono.MobileAzureManager.Core.Models
{
    public class MenuItem 
    {

        #region Public Properties

        public string NameResourceKey { get; set; }

        public string ImageUrl { get; set; }

        public Type ViewModelType { get; set; }

        #endregion
    }
}
