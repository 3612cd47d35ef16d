/*
 * Gives the app one shared entry point for storing categories. Each write goes to whatever default
 * database DBAbstractionLayer.Instance() returns at the time of the call, and a DBManagerError
 * from it reaches the caller unchanged.
 */
using ValdaRen.Helpers;
using ValdaRen.Model;
using ValdaRen.Manager.ErrorManager;
using System;
using System.Collections.Generic;

namespace ValdaRen.Manager.ClientManager
{
    internal class ClientCategoryManager : ICategoryManager
    {
        private ClientCategoryManager()
        {
        }

        /// <summary>
        /// Lazy&lt;T&gt; built from only a factory runs that factory once, even when several
        /// threads ask first at the same time, so every caller of Instance shares this one object.
        /// </summary>
        private static readonly Lazy<ClientCategoryManager> CCategoryManager = new Lazy<ClientCategoryManager>(() =>
        {
            return new ClientCategoryManager();
        });

        public static ClientCategoryManager Instance
        {
            get
            {
                return CCategoryManager.Value;
            }

        }

        public void SetCategoryDetails(Category category)
        {
            try
            {
                DBAbstractionLayer.Instance().GetDefaultDB().SetCategoryDetails(category);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }

        public void GetAllCategories()
        {
        }

        public void GetCategoryDetails(int id)
        {
        }

        public void SetAllCategoryDetails(List<Category> categoryList)
        {
            try
            {
                DBAbstractionLayer.Instance().GetDefaultDB().SetAllCategoryDetails(categoryList);
            }
            catch (DBManagerError)
            {
                throw;
            }
        }
    }
}
