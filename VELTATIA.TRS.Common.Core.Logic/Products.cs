using System;
using System.Collections;
using System.Data;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// An installed product: one velvovo_products row. Products are looked up by name, ignoring
    /// case, or by key.
    /// </summary>
    public class Products : NameObject, IProducts
    {
        [Dependency]
        public Func<IDBProductsRepository> GetDBProductsRepository { get; set; }

        [Dependency]
        public Func<IProducts> CreateProducts { get; set; }

        public VelvovoProduct DataModel { get; set; } = new VelvovoProduct();

        public override long ID
        {
            get => DataModel.Productkey;
            set => DataModel.Productkey = value;
        }

        public override string Name
        {
            get => DataModel.ProductName;
            set => DataModel.ProductName = value;
        }

        public string ProductName
        {
            get => DataModel.ProductName;
            set => DataModel.ProductName = value;
        }

        public string Version
        {
            get => DataModel.ProductVersion;
            set => DataModel.ProductVersion = value;
        }

        public DateTime LastUpdated
        {
            get => DataModel.LastUpdated ?? DateTime.MinValue;
            set => DataModel.LastUpdated = value;
        }

        public string PatchNumber
        {
            get => DataModel.PatchNumber;
            set => DataModel.PatchNumber = value;
        }

        public IProducts CreateProduct()
        {
            return CreateProducts();
        }

        private ProductsCollection ToProducts(DataSet ds)
        {
            ProductsCollection products = new ProductsCollection();
            if ((ds?.Tables.Count ?? 0) == 0)
                return products;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                IProducts product = CreateProducts();
                product.DataModel = Data2Object(row);
                products.Add(product);
            }
            return products;
        }

        public CollectionBase GetProductsList()
        {
            using (IDBProductsRepository repository = GetDBProductsRepository())
                return ToProducts(repository.GetProducts());
        }

        /// <summary>
        /// The product of that name, ignoring case, or null when none is installed.
        /// </summary>
        public IProducts GetProductByName(string productName)
        {
            return GetProductsList().Cast<IProducts>().FirstOrDefault(p => string.Equals(p.Name, productName, StringComparison.OrdinalIgnoreCase));
        }

        public IProducts GetProductById(long pid)
        {
            using (IDBProductsRepository repository = GetDBProductsRepository())
                return ToProducts(repository.GetProductByProductKey(pid)).Cast<IProducts>().FirstOrDefault();
        }

        public void ResetReferences()
        {
        }

        public VelvovoProduct Data2Object(DataRow row)
        {
            return row.ConvertToModel<VelvovoProduct>();
        }

        public void InsertDb()
        {
            using (IDBProductsRepository repository = GetDBProductsRepository())
                ID = repository.AddNew(DataModel) ?? 0;
        }

        public void UpdateDb()
        {
            using (IDBProductsRepository repository = GetDBProductsRepository())
                repository.Update(DataModel);
        }

        public void DeleteDb()
        {
            using (IDBProductsRepository repository = GetDBProductsRepository())
                repository.Delete(ID);
        }
    }
}
