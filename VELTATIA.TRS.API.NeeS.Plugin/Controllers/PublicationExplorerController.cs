/*
 * Exposes HTTP endpoints under api/nees/PublicationExplorer for reading and maintaining
 * categories, products addressed by category ID, and publication types addressed by category and
 * product ID. Every action gets a PublicationExplorerLogic from the plugin's Unity container
 * through a factory delegate built in the constructor, calls one logic member and returns the
 * awaited result with status 200. Reads are GET requests with IDs in the route, while adds,
 * updates and deletes are POST requests that carry a model and return the logic's bool. Any
 * exception thrown while the logic call runs or is awaited is logged and answered with status 500.
 */
#region
using System;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using Unity.Resolution;
#endregion

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
	[Route("api/nees/[controller]")]
	public class PublicationExplorerController : NeeSBaseController
	{
		/// <summary>
		/// A single logger, named after the controller type and shared by all instances, receives
		/// the error from every catch block below.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Holds a factory rather than a resolved object, so nothing is resolved at construction;
		/// each action calls Invoke once and uses that one logic object for the whole request.
		/// </summary>
		Func<PublicationExplorerLogic> _publicationExplorerFunc;

		public PublicationExplorerController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
		{
			// Resolves from the plugin's static container with no overrides; the container's
			// registration decides whether repeated calls return a new or a shared instance.
			_publicationExplorerFunc = new Func<PublicationExplorerLogic>(() => PluginPackage.PluginContainer.Resolve<PublicationExplorerLogic>(Array.Empty<ResolverOverride>()));
		}

		#region MovementalRules

		#region Category
		[HttpGet]
		[Route("GetCategories")]
		public async Task<IActionResult> GetCategories()
		{
			// Invoke runs before the try, so an exception from container resolution is not caught
			// or logged by this action; every action below has the same order.
			var funcData = _publicationExplorerFunc.Invoke().GetCategories;
			try
			{
				// Ok serializes whatever the logic's task yields as the 200 response body.
				var result = await funcData();
				return Ok(result);
			}
			catch (Exception e)
			{
				// Every failure is logged with the full exception and answered with a bare 500.
				Log.Error("GetCategories throws exception", e);
				return StatusCode(500);
			}
		}

		[HttpGet]
		[Route("GetCategory/{categoryID}")]
		public async Task<IActionResult> GetCategory(long categoryID)
		{
			// categoryID comes from the last route segment, e.g. GET
			// api/nees/PublicationExplorer/GetCategory/42 passes 42.
			var funcData = _publicationExplorerFunc.Invoke().GetCategory;
			try
			{
				var result = await funcData(categoryID);
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("GetCategory throws exception", e);
				return StatusCode(500);
			}
		}

		[HttpPost]
		[Route("AddCategory")]
		public async Task<IActionResult> AddCategory(Models.CategoryModel category)
		{
			var logic = _publicationExplorerFunc.Invoke();
			// AddCategory is called synchronously, and Task.FromResult wraps its bool so it fits
			// the same await pattern. Because the call sits inside the lambda, it runs only when
			// funcData is invoked inside the try, so its exceptions are caught.
			var funcData = new Func<Task<bool>>(() => Task.FromResult(logic.AddCategory(category)));
			try
			{
				var result = await funcData();
				// A false from the logic is still sent with status 200; only an exception produces
				// 500. The other add, update and delete actions behave the same way.
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("AddCategory throws exception", e);
				return StatusCode(500);
			}
		}

		[HttpPost]
		[Route("UpdateCategory")]
		public async Task<IActionResult> UpdateCategory(Models.CategoryModel category)
		{
			var logic = _publicationExplorerFunc.Invoke();
			// The task returned by UpdateCategory is awaited directly, so awaiting funcData
			// yields its bool.
			var funcData = new Func<Task<bool>>(() => logic.UpdateCategory(category));
			try
			{
				var result = await funcData();
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("UpdateCategory throws exception", e);
				return StatusCode(500);
			}
		}

		[HttpPost]
		[Route("DeleteCategory")]
		public async Task<IActionResult> DeleteCategory(Models.CategoryModel category)
		{
			var logic = _publicationExplorerFunc.Invoke();
			// The lambda defers the call until it is invoked inside the try, so both a synchronous
			// throw and a faulted task reach the catch.
			var funcData = new Func<Task<bool>>(() => logic.DeleteCategory(category));
			try
			{
				var result = await funcData();
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("DeleteCategory throws exception", e);
				return StatusCode(500);
			}
		}
		#endregion

		#region Product
		[HttpGet]
		[Route("GetProducts/{categoryID}")]
		public async Task<IActionResult> GetProducts(int categoryID)
		{
			// The category ID is bound as int here, unlike the long used by GetCategory and
			// GetProduct.
			var funcData = _publicationExplorerFunc.Invoke().GetProductList;
			try
			{
				var result = await funcData(categoryID);
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("GetProducts throws exception", e);
				return StatusCode(500);
			}
		}

		[HttpGet]
		[Route("GetProduct/{categoryID}/{productID}")]
		public async Task<IActionResult> GetProduct(long categoryID, long productID)
		{
			var funcData = _publicationExplorerFunc.Invoke().GetProduct;
			try
			{
				// Route segments map in order, e.g. GetProduct/3/17 gives categoryID 3 and
				// productID 17.
				var result = await funcData(categoryID, productID);
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("GetProduct throws exception", e);
				return StatusCode(500);
			}
		}

		[HttpPost]
		[Route("AddProduct")]
		public async Task<IActionResult> AddProduct(Models.ProductModel product)
		{
			var logic = _publicationExplorerFunc.Invoke();
			// AddProduct already returns a task, so unlike AddCategory it needs no Task.FromResult
			// wrapper.
			var funcData = new Func<Task<bool>>(() => logic.AddProduct(product));
			try
			{
				var result = await funcData();
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("AddProduct throws exception", e);
				return StatusCode(500);
			}
		}

		[HttpPost]
		[Route("UpdateProduct")]
		public async Task<IActionResult> UpdateProduct(Models.ProductModel product)
		{
			var logic = _publicationExplorerFunc.Invoke();
			var funcData = new Func<Task<bool>>(() => logic.UpdateProduct(product));
			try
			{
				var result = await funcData();
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("UpdateProduct throws exception", e);
				return StatusCode(500);
			}
		}

		[HttpPost]
		[Route("DeleteProduct")]
		public async Task<IActionResult> DeleteProduct(Models.ProductModel product)
		{
			var logic = _publicationExplorerFunc.Invoke();
			var funcData = new Func<Task<bool>>(() => logic.DeleteProduct(product));
			try
			{
				var result = await funcData();
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("DeleteProduct throws exception", e);
				return StatusCode(500);
			}
		}
		#endregion

		#region Publication Type
		[HttpGet]
		[Route("GetPublicationTypes/{categoryID}/{productID}")]
		public async Task<IActionResult> GetPublicationTypes(int categoryID, int productID)
		{
			var funcData = _publicationExplorerFunc.Invoke().GetPublicationTypes;
			try
			{
				// Both IDs are bound as int here, while GetPublicationType takes long values for
				// the same route positions.
				var result = await funcData(categoryID, productID);
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("GetPublicationTypes throws exception", e);
				return StatusCode(500);
			}
		}

		[HttpGet]
		[Route("GetPublicationType/{categoryID}/{productID}/{publicationTypeID}")]
		public async Task<IActionResult> GetPublicationType(long categoryID, long productID, long publicationTypeID)
		{
			var funcData = _publicationExplorerFunc.Invoke().GetPublicationType;
			try
			{
				// The three route segments map in order to the category, product and publication
				// type IDs, e.g. GetPublicationType/3/17/5.
				var result = await funcData(categoryID, productID, publicationTypeID);
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("GetPublicationType throws exception", e);
				return StatusCode(500);
			}
		}

		[HttpPost]
		[Route("AddPublicationType")]
		public async Task<IActionResult> AddPublicationType(Models.PublicationTypeModel publicationType)
		{
			var logic = _publicationExplorerFunc.Invoke();
			var funcData = new Func<Task<bool>>(() => logic.AddPublicationType(publicationType));
			try
			{
				var result = await funcData();
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("AddPublicationType throws exception", e);
				return StatusCode(500);
			}
		}

		[HttpPost]
		[Route("UpdatePublicationType")]
		public async Task<IActionResult> UpdatePublicationType(Models.PublicationTypeModel publicationType)
		{
			var logic = _publicationExplorerFunc.Invoke();
			var funcData = new Func<Task<bool>>(() => logic.UpdatePublicationType(publicationType));
			try
			{
				var result = await funcData();
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("UpdatePublicationType throws exception", e);
				return StatusCode(500);
			}
		}

		[HttpPost]
		[Route("DeletePublicationType")]
		public async Task<IActionResult> DeletePublicationType(Models.PublicationTypeModel publicationType)
		{
			var logic = _publicationExplorerFunc.Invoke();
			var funcData = new Func<Task<bool>>(() => logic.DeletePublicationType(publicationType));
			try
			{
				var result = await funcData();
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("DeletePublicationType throws exception", e);
				return StatusCode(500);
			}
		}

		[HttpGet]
		[Route("CheckDeletePublicationType/{publicationTypeID}")]
		public async Task<IActionResult> CheckDeletePublicationType(long publicationTypeID)
		{
			// Only the publication type ID is taken from the route, unlike the other publication
			// type reads, which also need category and product IDs.
			var logic = _publicationExplorerFunc.Invoke();
			var funcData = new Func<Task<bool>>(() => logic.CheckDeletePublicationType(publicationTypeID));
			try
			{
				var result = await funcData();
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("DeletePublicationType throws exception", e);
				return StatusCode(500);
			}
		}
		#endregion

		#endregion
	}
}
