/*
 * Serves the docbase, product, application and metadata lookups under api/ectd/metadataService
 * from two sources: the FirstDoc docbase list and Tortenex. Most actions load the FirstDoc list
 * with GetDocBase and match the route's docbase by exact, case-sensitive name. A match is handled
 * by FirstDoc and FdrdMetadata. Any other name goes to Tortenex. The business objects are resolved
 * from PluginPackage.PluginContainer on each use, and every action logs a caught exception at
 * Fatal and returns InternalServer(e).
 */
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Fdrd.Metadata;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
	[Route("api/ectd/metadataService")]
	public class FirstDocController : EctdBaseController
	{
		/// <summary>
		/// Each call of one of these delegates asks the container again, so an action that invokes
		/// FirstDocBusiness() twice makes two resolutions.
		/// </summary>
		private Func<FirstDoc> FirstDocBusiness { get; set; }
		private Func<TortenexMetadataService> TortenexBusiness { get; set; }
		private Func<FdrdMetadata> CreateFdrdMetadata { get; set; }
		/// <summary>
		/// One static logger is shared by all instances and named after the controller type.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public FirstDocController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
		{
			// Only the lambdas are stored here, so the container is first touched when an action
			// invokes them, not when the controller is built.
			FirstDocBusiness = () => PluginPackage.PluginContainer.Resolve<FirstDoc>();
			TortenexBusiness = () => PluginPackage.PluginContainer.Resolve<TortenexMetadataService>();
			CreateFdrdMetadata = () => PluginPackage.PluginContainer.Resolve<FdrdMetadata>();
		}

		[HttpGet]
		[Route("GetDocBase")]
		public async Task<IActionResult> GetDocBase()
		{
			try
			{
				List<DocbaseEntry> docBaseList = await FirstDocBusiness().GetDocBase();
				// The tuple order is Url, Docbase, Host, FdrdOnly, RetrieveOnDemand, and it
				// serializes as Item1 to Item5, so clients depend on these positions.
				List<Tuple<string, string, string, bool, bool>> ret = docBaseList.Select(s => new Tuple<string, string, string, bool, bool>(s.Url, s.Docbase, s.Host, s.FdrdOnly, s.RetrieveOnDemand)).ToList();

				List<DocbaseEntry> tortenex = await TortenexBusiness().GetVolumes();
				// Tortenex volumes come after the FirstDoc entries. Their Host is always the literal
				// "Tortenex", which tells the two kinds apart.
				ret.AddRange(tortenex.Select(s => new Tuple<string, string, string, bool, bool>(s.Url, s.Docbase, "Tortenex", s.FdrdOnly, s.RetrieveOnDemand)));
				return Ok(ret);
			}
			catch (Exception e)
			{
				Log.Fatal("GetDocBase throws exception", e);
				return InternalServer(e);
			}
		}

		[HttpGet]
		[Route("GetProductByDocBase/{docbase}")]
		public async Task<IActionResult> GetProductByDocBase(string docbase)
		{
			try
			{
				// There is no not-found branch. A name absent from the FirstDoc list always falls
				// through to the Tortenex lookup below.
				var selectedDocbaseEntry = (await FirstDocBusiness().GetDocBase()).Where(res => res.Docbase == docbase).FirstOrDefault();
				if (selectedDocbaseEntry != null)
				{
					// Cast throws if an element of Products is not a ProductEntry, and a null
					// Products throws too; either way the catch returns the server error.
					List<Tuple<string, string>> products = selectedDocbaseEntry.Products.Cast<ProductEntry>().Select(s => new Tuple<string, string>(s.Product.productCode, s.Product.productName)).ToList();
					return Ok(products);
				}

				//Check Tortenex
				var family = TortenexBusiness().GetProductFamilies(docbase, false).Select(s => new Tuple<object, object>(s["Id"], s["Description"])).ToList();
				return Ok(family);
			}
			catch (Exception e)
			{
				Log.Fatal("GetProductByDocBase throws exception", e);
				return InternalServer(e);
			}
		}

		[HttpGet]
		[Route("GetApplicationByProduct/{docbase}/{productCode}")]
		public async Task<IActionResult> GetApplicationByProduct(string docbase, string productCode)
		{
			try
			{
				var selectedDocbaseEntry = (await FirstDocBusiness().GetDocBase()).Where(res => res.Docbase == docbase).FirstOrDefault();
				if (selectedDocbaseEntry != null)
				{
					// FirstOrDefault leaves selectedProduct null when no product code matches, and
					// it is passed on as is.
					ProductEntry selectedProduct = selectedDocbaseEntry.Products.Cast<ProductEntry>().Where(s => s.Product.productCode == productCode).FirstOrDefault();
					List<ApplicationEntry> applications = FirstDocBusiness().GetApplicationByProduct(selectedProduct);
					return Ok(applications);
				}

				//Check Tortenex
				var application = TortenexBusiness().GetApplicationByProductFamily(docbase, productCode).Select(s => new Tuple<object, object>(s["Id"], s["Description"])).ToList();
				return Ok(application);
			}
			catch (Exception e)
			{
				Log.Fatal("GetApplicationByProduct throws exception", e);
				return InternalServer(e);
			}
		}

		[HttpGet]
		[Route("IsLogOnDocbase/{docbase}")]
		public async Task<IActionResult> IsLogOnDocbase(string docbase)
		{
			try
			{
				var isLogOn = false;
				var selectedDocbaseEntry = (await FirstDocBusiness().GetDocBase()).Where(res => res.Docbase == docbase).FirstOrDefault();
				if (selectedDocbaseEntry != null)
				{
					// An unknown docbase gives false. Tortenex is never consulted here.
					isLogOn = CreateFdrdMetadata().LogOnDocbase(selectedDocbaseEntry);
				}				
				return Ok(isLogOn);
			}
			catch (Exception e)
			{
				Log.Fatal("IsLogOnDocbase throws exception", e);
				return InternalServer(e);
			}
		}

		[HttpPost]
		[Route("MapFdrdMetadata/{docbase}/{productCode}/{appCode?}")]
		public async Task<IActionResult> MapFdrdMetadata(string docbase, string productCode, string appCode, [FromBody] FirstDocMapping fdrdMapping)
		{
			try
			{
				// This is to work around Fortify false positive that the mapping data sent by the client
				// is not the same type as the .NET API expects.
				// However, the error may be referring to MapFdrdMetadata(DocbaseEntry, string) - same number of parameters
				// and the second parameter can take a "string" or the UI mapping (different object type).
				Regex objCheck = new Regex("^[a-zA-Z0-9]*$");
				// The pattern allows only ASCII letters and digits. For example, "AB12" passes,
				// while "AB-12" or "AB 12" returns an empty dictionary with 200 rather than an
				// error. The check runs before either source is consulted. appCode is not checked.
				if (!objCheck.Match(productCode).Success)
				{
					return Ok(new Dictionary<string, object>());
				}

				var selectedDocbaseEntry = (await FirstDocBusiness().GetDocBase()).Where(res => res.Docbase == docbase).FirstOrDefault();
				if (selectedDocbaseEntry != null)
				{
					ProductEntry selectedProduct = selectedDocbaseEntry.Products.Cast<ProductEntry>().Where(s => s.Product.productCode == productCode).FirstOrDefault();
					// An unknown product code gives the same empty dictionary as a rejected one.
					if (selectedProduct == null)
					{
						return Ok(new Dictionary<string, object>());
					}
					// appCode is optional in the route, so it can be null here. A missing or
					// unmatched code leaves selectedApp null.
					ApplicationEntry selectedApp = FirstDocBusiness().GetApplicationByProduct(selectedProduct).Where(a => a.applicationNumberCode == appCode).FirstOrDefault();
					// This must come before GetMappedValue, which receives the product with this
					// application attached. It overwrites any Application the entry already held,
					// even with null.
					selectedProduct.Application = selectedApp;
					var mappedData = CreateFdrdMetadata().GetMappedValue(fdrdMapping, selectedProduct);
					return Ok(mappedData);
				}

				//Check Tortenex
				var metadata = TortenexBusiness().GetMappedValue(docbase, productCode, appCode, fdrdMapping);
				return Ok(metadata);
			}
			catch (Exception e)
			{
				Log.Fatal("MapFdrdMetadata throws exception", e);
				return InternalServer(e);
			}
		}

		[HttpGet]
		[Route("Retrieve/{docbase}")]
		public async Task<IActionResult> Retrieve(string docbase)
		{
			try
			{
				// The list is fetched fresh on each request. The chosen entry is then either
				// cleared or replaced below.
				List<DocbaseEntry> docBaseList = await FirstDocBusiness().GetDocBase(); // get metadata of all Docbases
				var selectedDocbaseEntry = docBaseList.Where(res => res.Docbase == docbase).FirstOrDefault();
				if (selectedDocbaseEntry != null)
				{
					// The retrieve-on-demand setting is read only when the docbase is a FirstDoc
					// one.
					var retrieveOnDemand = await FirstDocBusiness().IsRetrieveOnDemand();
					if (retrieveOnDemand)
					{
						// if Retrieve On Demand then DMS will call API to retrieve only this Docbase metadata when see a link need to retrieve, no need to call webservice to retrieve
						selectedDocbaseEntry.ClearDictionaries();
					}
					else
					{
						// else call webservice to retrieve this Docbase metadata
						selectedDocbaseEntry = CreateFdrdMetadata().RetrieveMetadata(selectedDocbaseEntry);
					}
					// The null-conditional operators let a null entry or null Products from
					// RetrieveMetadata produce Ok with a null body instead of throwing.
					List<Tuple<string, string>> products = selectedDocbaseEntry?.Products?.Cast<ProductEntry>().Select(s => new Tuple<string, string>(s.Product.productCode, s.Product.productName)).ToList();
					return Ok(products);
				}

				// if not Docbase -> Tortenex
				var family = TortenexBusiness().GetProductFamilies(docbase, true).Select(s => new Tuple<object, object>(s["Id"], s["Description"])).ToList();
				return Ok(family);
			}
			catch (Exception e)
			{
				Log.Fatal("Retrieve throws exception", e);
				return InternalServer(e);
			}
		}
		
		[HttpGet]
		[Route("IsRetrieveOnDemand")]
		public async Task<IActionResult> IsRetrieveOnDemand()
		{
			try
			{
				var ret = await FirstDocBusiness().IsRetrieveOnDemand();
				return Ok(ret);
			}
			catch (Exception e)
			{
				Log.Fatal("IsRetrieveOnDemand throws exception", e);
				return InternalServer(e);
			}
		}

		[HttpPost]
		[Route("SaveFdrdMetadata/{appKey}/{submissionNumber}")]
		public async Task<IActionResult> SaveFdrdMetadata([FromBody] FirstDocInfo selectedFdrdInfo, long appKey, string submissionNumber)
		{
			try
			{
				// A docbase name missing from the FirstDoc list is taken to be Tortenex, so an
				// unknown name still reaches SaveSubmissionConfig.
				var selectedDocbaseEntry = (await FirstDocBusiness().GetDocBase()).Where(res => res.Docbase == selectedFdrdInfo.DocbaseName).FirstOrDefault();
				if (selectedDocbaseEntry != null)
				{
					// When no product matches, SaveFdrdMetadata below still runs with a null
					// product, and no application lookup is made.
					ProductEntry selectedProduct = selectedDocbaseEntry.Products.Cast<ProductEntry>().Where(s => s.Product.productCode == selectedFdrdInfo.ProductCode).FirstOrDefault();
					if (selectedProduct != null)
					{
						ApplicationEntry selectedApp = FirstDocBusiness().GetApplicationByProduct(selectedProduct).Where(a => a.applicationNumberCode == selectedFdrdInfo.ApplicationNumberCode).FirstOrDefault();
						// The application is attached before the save, so the stored metadata
						// carries it. An unmatched ApplicationNumberCode stores null.
						selectedProduct.Application = selectedApp;
					}
					await CreateFdrdMetadata().SaveFdrdMetadata(appKey, submissionNumber, selectedProduct);
					return Ok();
				}

				//Save Tortenex config
				await TortenexBusiness().SaveSubmissionConfig(appKey, submissionNumber, selectedFdrdInfo);
				return Ok();
			}
			catch (Exception e)
			{
				Log.Fatal("SaveFdrdMetadata throws exception", e);
				return InternalServer(e);
			}
		}

		[HttpGet]
		[Route("GetFdrdInfo/{appKey}/{submissionNumber}")]
		public async Task<IActionResult> GetFdrdInfo(long appKey, string submissionNumber)
		{
			try
			{
				// The saved info is read from FdrdMetadata alone. No docbase lookup or Tortenex
				// branch is taken here.
				var selectedFdrdInfo = await CreateFdrdMetadata().LoadFdrdMetadata(appKey, submissionNumber);
				return Ok(selectedFdrdInfo);
			}
			catch (Exception e)
			{
				Log.Fatal("GetFdrdInfo throws exception", e);
				return InternalServer(e);
			}
		}

		[HttpGet]
		[Route("IsEnableFDRDWebService")]
		public async Task<IActionResult> IsEnableFDRDWebService()
		{
			try
			{
				// The result is true when either the FDRD section or the Tortenex section exists.
				// The Tortenex check is synchronous and is skipped if the first one throws.
				var isEnableFdrdWebservice = await FirstDocBusiness().GetFdrdSection() != null;
				var isTortenexEnabled = TortenexBusiness().GetSection() != null;
				return Ok(isEnableFdrdWebservice || isTortenexEnabled);
			}
			catch (Exception e)
			{
				Log.Fatal("GetFdrdInfo throws exception", e);
				return InternalServer(e);
			}
		}

		[HttpGet]
		[Route("IsShowHideFdrd")]
		public async Task<IActionResult> IsShowHideFdrd()
		{
			try
			{
				// Both flags are awaited one after the other, and either one being true turns the
				// result on.
				var isShowHideFdrd = await FirstDocBusiness().IsShowFdrd();
				var isTortenexEnabled = await TortenexBusiness().IsShow();
				return Ok(isShowHideFdrd || isTortenexEnabled);
			}
			catch (Exception e)
			{
				Log.Fatal("IsShowHideFdrd throws exception", e);
				return InternalServer(e);
			}
		}
	}
}
