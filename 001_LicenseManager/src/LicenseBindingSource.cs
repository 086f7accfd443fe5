/*
 * Presents product licenses as flat grid rows: each product row is followed by its module rows
 * whenever ShowModules is set. The authoritative list is _licenseData.ProdLicenses. Publish
 * rebuilds the rows from that list, Retrieve copies the Selected flags of the product rows back
 * into it, and the index helpers convert between row positions and list positions. Adding, moving
 * and writing licenses keep demo and uni entries at the end of the list. The class also reads and
 * writes the encrypted license file and a license-names file under an app-data path, and works out
 * which licenses are usable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LicenseManager.GUI;
using SharedResources.Properties;

namespace LicenseManager
{
    public class LicenseBindingSource : BindingSource
    {
        /// <summary>
        /// Static, so the first read path warns about the old file format at most once per process,
        /// across every instance.
        /// </summary>
        private static bool _oldFormatShown;

        /// <summary>
        /// Replaced by an empty LicenseData when the license file cannot be read in either format.
        /// </summary>
        private LicenseData _licenseData = new LicenseData();

        public bool WithGui { get; set; }

        public Control Owner { get; set; }

        /// <summary>
        /// Set to true only when ReadLicensesFromCryptedFile had to fall back to the 2015_01
        /// format.
        /// </summary>
        public bool RefreshNeeded { get; private set; }

        /// <summary>
        /// Stays -1 until the first Publish; after that it holds the number of product licenses at
        /// that Publish, not the number of rows.
        /// </summary>
        public int PublishedLicenses { get; private set; } = -1;
        /// <summary>
        /// Set by ReadLicensesFromCryptedFile and WriteLicensesToCryptedFile; StoredInProgDataPath
        /// and StoredInAppDataPath test this value.
        /// </summary>
        public string LicensesDataPath { get; private set; }

        /// <summary>
        /// The index is checked against ProdLicenses, not against the grid rows; indexes out of
        /// range and indexes of demo or uni entries are ignored.
        /// </summary>
        public void SetUsable(int prodRowIdx, bool usable = true)
        {
            if (!IsValidProdLicIndex(prodRowIdx))
            {
                return;
            }
            // Set at ProdLicenses also. (Because CmManager.CheckStatus will be called AFTER MarkUsableProducts
            // and overwrites the Usable flag in shown products. Not CmStatus!)
            GetProductLicenses()[prodRowIdx].Product.Usable = usable;
        }

        /// <summary>
        /// While an owning FrmLicenseDialog rebuilds its rows, its quick-validate timer is stopped
        /// and then restarted; an owner of any other type is skipped through the
        /// InvalidCastException.
        /// </summary>
        public void Publish(bool updateUsableFlag) // Repopulates the BindingSource
        {
            PublishedLicenses = _licenseData.ProdLicenses.Count;
            if (Owner != null)
                try
                {
                    ((LicenseManager.GUI.FrmLicenseDialog)Owner).StopQuickValidateLicenseTimer();
                }
                catch (System.InvalidCastException)
                { }
            // Binding stays suspended while rows are cleared and re-added, so bound controls see a
            // single change instead of one per row.
            SuspendBinding();
            Clear();

            foreach (ProductLicense prodLicense in _licenseData.ProdLicenses)
            {
                // With updateUsableFlag, "Borrowing only" licenses and usable "Standard &
                // borrowing" licenses are queried again through UpdateSingleLicense; they take
                // over its Usable flag only when it returns a product.
                if (updateUsableFlag)
                {
                    // Borrowed Ticket will be also restored to have always latest information. (Special case: Borrow Server only)
                    // Master must to be checked, otherwise we have the need to double preffix-licnn in the LicensesXML,
                    // because we don't want to reactivate a Master Ticket, which can cause high expense
                    if (prodLicense.Product.LicenseTypeName == "Borrowing only" ||
                        (prodLicense.Product.LicenseTypeName == "Standard & borrowing" && prodLicense.Product.Usable)
                        )
                    {
                        CmManager cmMgr = new CmManager(null);
                        ProductLicense restoredProduct = cmMgr.UpdateSingleLicense(prodLicense, false);
                        if (restoredProduct.Product != null)
                            prodLicense.Product.Usable = restoredProduct.Product.Usable;
                    }
                }

                Add(prodLicense.Product);

                // Module rows are added only when ShowModules is set; GetProductRowIdx relies on
                // this same layout.
                if (!prodLicense.Product.ShowModules)
                    continue;

                foreach (License lic in prodLicense.Modules)
                {
                    Add(lic);
                }
            }
            ResumeBinding();
            if (Owner != null)
                try
                {
                    ((LicenseManager.GUI.FrmLicenseDialog)Owner).StartQuickValidateLicenseTaskAndTimer();
                }
                catch (System.InvalidCastException)
                { }
        }

        /// <summary>
        /// prodIdx is a position in ProdLicenses, not a grid row.
        /// </summary>
        public List<License> GetProductModules(int prodIdx)
        {
            return _licenseData.ProdLicenses[prodIdx].Modules;
        }

        /// <summary>
        /// Module rows go directly after the product row, in list order. Example: a product at row
        /// 3 with two modules gets them at rows 4 and 5. Precondition: those modules are not
        /// already shown.
        /// </summary>
        public void ShowProductModules(int prodIdx)
        {
            int lastProdRowIdx = GetProductRowIdx(prodIdx);

            foreach (License module in _licenseData.ProdLicenses[prodIdx].Modules)
            {
                lastProdRowIdx++;
                Insert(lastProdRowIdx, module);
            }
        }

        /// <summary>
        /// Every RemoveAt at the same position shifts the next module row into it, so removing
        /// Modules.Count times clears all of them. Example: product row 3 with two modules means
        /// RemoveAt(4) twice.
        /// </summary>
        public void HideProductModules(int prodIdx)
        {
            int firstRowModuleIdx = GetProductRowIdx(prodIdx) + 1;

            foreach (int i in Enumerable.Range(1, _licenseData.ProdLicenses[prodIdx].Modules.Count))
            {
                RemoveAt(firstRowModuleIdx);
            }
        }

        /// <summary>
        /// The n-th product row is mapped to ProdLicenses[n], so the row order must match the list
        /// order that Publish produced; product rows beyond the end of the list are skipped. The
        /// rows are copied with ToList before the loop.
        /// </summary>
        public void Retrieve()
        // Read DataSource from DataGridView
        {
            int prodIdx = 0;

            foreach (License license in this.Cast<License>().ToList())
            {
                if (!license.IsProduct)
                {
                    continue;
                }

                if (_licenseData.ProdLicenses.Count <= prodIdx)
                {
                    continue;
                }

                _licenseData.ProdLicenses[prodIdx].Product.Selected = license.Selected;
                prodIdx++;
            }
        }

        public bool GetAutoBook()
        {
            return _licenseData.AutoBook;
        }

        public void SetAutoBook(bool set)
        {
            _licenseData.AutoBook = set;
        }

        public bool GetLicenseDetailView()
        {
            return _licenseData.LicenseDetailView;
        }

        public void SetLicenseDetailView(bool set)
        {
            _licenseData.LicenseDetailView = set;
        }

        public List<ProductLicense> GetProductLicenses()
        {
            return _licenseData.ProdLicenses;
        }

        /// <summary>
        /// True as soon as any product license does not come from localhost; an empty list gives
        /// false.
        /// </summary>
        public bool ContainsServerLicenses()
        {
            return _licenseData.ProdLicenses.Any(prodLic => !prodLic.Product.IsFromLocalhost);
        }

        /// <summary>
        /// Negative indexes give null; indexes past the last row are not checked here.
        /// </summary>
        public License GetLicense(int idx)
        {
            if (idx < 0)
            {
                return null;
            }

            return (License)this[idx];
        }

        /// <summary>
        /// Two licenses count as the same when product code, feature map, box serial, box mask and
        /// firm code all match; the lookups that take a License use this comparison.
        /// </summary>
        public bool Equals(License first, License second)
        {
            return (first.ProductCode == second.ProductCode) &&
                   (first.FeatureMap == second.FeatureMap) &&
                   (first.BoxSerial == second.BoxSerial) &&
                   (first.BoxMask == second.BoxMask) &&
                   (first.FirmCode == second.FirmCode);
        }

        /// <summary>
        /// rowIdx may point at a module row: the search first walks up to the nearest product row,
        /// then looks that product up in the list by identity. Negative input returns -1.
        /// </summary>
        public int GetProductIdx(int rowIdx)
        {
            if (rowIdx < 0)
            {
                return -1;
            }

            int productRowIdx =
                GetNearestProductRowIdx(rowIdx, -1); // Get product row idx of selected module or product.

            return GetProductIdx(GetLicense(productRowIdx));
        }

        /// <summary>
        /// Linear search where the first identical product wins; returns -1 when there is no match.
        /// </summary>
        private int GetProductIdx(License searchLicense)
        {
            for (int productIdx = 0; productIdx < _licenseData.ProdLicenses.Count; productIdx++)
            {
                if (Equals(searchLicense, _licenseData.ProdLicenses[productIdx].Product))
                {
                    return productIdx;
                }
            }

            return -1;
        }

        /// <summary>
        /// Merges incoming products by identity. A new product is appended. An existing one is
        /// replaced in place and keeps the old Usable flag. Demo and uni entries are then moved to
        /// the end and the rows are rebuilt. Null input changes nothing and does not republish.
        /// </summary>
        public void UpdateOrAddProductLicenses(List<ProductLicense> newLicenses, bool setUsableforNewLicenses = false)
        {
            if (newLicenses == null)
                return;

            foreach (ProductLicense newLicense in newLicenses)
            {
                int existingProductLicenseIdx = GetProductIdx(newLicense.Product);

                if (existingProductLicenseIdx < 0)
                {
                    // A new product starts as usable, except when it is not a standard license and
                    // is either unprepared or acts only as a borrow server.
                    if (setUsableforNewLicenses)
                    {
                        // Usable as default value
                        newLicense.Product.Usable = true;

                        // When there are additional modules, then checkboxes of modules shall be selectable instead of the product
                        if (newLicense.Product.LicenseType != (int)CmLicenseBorrowType.StandardLicense)
                        {
                            if (newLicense.Product.LicenseIsUnprepared || newLicense.Product.ActAsBorrowServerOnly)
                                newLicense.Product.Usable = false;
                        }
                    }

                    _licenseData.ProdLicenses.Add(newLicense);
                }
                else
                {
                    newLicense.Product.Usable = _licenseData.ProdLicenses[existingProductLicenseIdx].Product.Usable;
                    // A non-empty incoming bound name is overwritten by the stored one; an empty
                    // incoming name stays empty.
                    if (!string.IsNullOrEmpty(newLicense.Product.BoundLicenseName))
                    {
                        newLicense.Product.BoundLicenseName =
                            _licenseData.ProdLicenses[existingProductLicenseIdx].Product.BoundLicenseName;
                    }

                    _licenseData.ProdLicenses[existingProductLicenseIdx] = newLicense;
                }
            }

            // Ensure demo licenses to be at the end of collection
            List<ProductLicense> demoLicences = new List<ProductLicense>();
            // Walking backwards keeps RemoveAt from shifting unvisited items, but it collects demo
            // entries in reverse. Example: demos A at 1 and B at 3 are appended as B, A.
            for (int i = _licenseData.ProdLicenses.Count - 1; i >= 0; i--)
            {
                if (Definitions.IsDemoOrUniActId(_licenseData.ProdLicenses[i].ActId))
                {
                    demoLicences.Add(_licenseData.ProdLicenses[i]);
                    _licenseData.ProdLicenses.RemoveAt(i);
                }
            }

            _licenseData.ProdLicenses.AddRange(demoLicences);

            Publish(false);
        }

        /// <summary>
        /// Only the first product flagged Usable is checked, and its IsUsableAndAvailable is
        /// returned; later usable products are ignored. False when no product is flagged Usable.
        /// </summary>
        public bool FirstUsableLicenseIsAvailable()
        {
            foreach (ProductLicense productLicense in _licenseData.ProdLicenses)
            {
                if (productLicense.Product.Usable)
                {
                    return productLicense.Product.IsUsableAndAvailable;
                }
            }

            return false;
        }

        /// <summary>
        /// The row at dgvRowIdx is matched by identity and is not walked up to its product first,
        /// so it must be a product row. The grid rows keep the removed product until the next
        /// Publish.
        /// </summary>
        public ProductLicense PullProductLicenseFrom(int dgvRowIdx)
        {
            Retrieve(); // Avoid retrieving later after removal of current element by calling Retrieve here.

            // Pull license out of collection
            int prodLicIdx = GetProductIdx((License)this[dgvRowIdx]);
            ProductLicense prodLicense = _licenseData.ProdLicenses[prodLicIdx];
            _licenseData.ProdLicenses.RemoveAt(prodLicIdx);
            return prodLicense;
        }

        /// <summary>
        /// Compares only the text before the first underscore. Example: "L1_2" and "L1_7" give
        /// true; "L1" and "L2_1" give false. Null input or an empty prefix such as "_x" gives
        /// false.
        /// </summary>
        public static bool CompareLiNo(string lino1, string lino2)
        {
            if (lino1 == null || lino2 == null) return false;

            string licnNoLic1 = null;
            string licnNoLic2 = null;
            var arr = lino1.Split(new char[] { '_' });
            if (arr.Length != 0) licnNoLic1 = arr[0];
            arr = lino2.Split(new char[] { '_' });
            if (arr.Length != 0) licnNoLic2 = arr[0];

            if (!string.IsNullOrEmpty(licnNoLic1) && !string.IsNullOrEmpty(licnNoLic2) && licnNoLic1 == licnNoLic2)
                return true;
            return false;
        }

        /// <summary>
        /// Finds a BorrowClient product with the same LiNo prefix, product code, feature map and
        /// box serial; returns -1 when there is none.
        /// </summary>
        public int GetProductIndexOfBorrowedLicense(License license)
        {
            for (int productIndex = 0; productIndex < _licenseData.ProdLicenses.Count; productIndex++)
            {
                CmLicenseBorrowType borrowType = (CmLicenseBorrowType)_licenseData.ProdLicenses[productIndex].Product.LicenseType;
                uint productCode = _licenseData.ProdLicenses[productIndex].Product.ProductCode;
                uint featureMap = _licenseData.ProdLicenses[productIndex].Product.FeatureMap;
                uint serial = _licenseData.ProdLicenses[productIndex].Product.BoxSerial;
                if (
                    CompareLiNo(_licenseData.ProdLicenses[productIndex].Product.LiNo, license.LiNo)
                    && productCode == license.ProductCode
                    && borrowType == CmLicenseBorrowType.BorrowClient
                    && featureMap == license.FeatureMap
                    && serial == license.BoxSerial
                    )
                    return productIndex;
            }
            return -1;
        }

        /// <summary>
        /// Finds a BorrowServer product by LiNo prefix, product code and feature map. The box
        /// serial is not compared, so the match can sit on any container.
        /// </summary>
        public int GetProductIndexOfMasterLicense(License license)
        {
            for (int productIndex = 0; productIndex < _licenseData.ProdLicenses.Count; productIndex++)
            {
                CmLicenseBorrowType borrowType = (CmLicenseBorrowType)_licenseData.ProdLicenses[productIndex].Product.LicenseType;
                uint productCode = _licenseData.ProdLicenses[productIndex].Product.ProductCode;
                uint featureMap = _licenseData.ProdLicenses[productIndex].Product.FeatureMap;

                if (CompareLiNo(_licenseData.ProdLicenses[productIndex].Product.LiNo, license.LiNo)
                    && productCode == license.ProductCode
                    && borrowType == CmLicenseBorrowType.BorrowServer
                    && featureMap == license.FeatureMap
                    )
                    return productIndex;
            }
            return -1;
        }

        /// <summary>
        /// The borrow type is not checked here. Serial and mask are compared with the given
        /// container instead of with the license.
        /// </summary>
        public int GetProductIndexOfBorrowedLicense(CmContainer container, License license)
        {
            for (int productIndex = 0; productIndex < _licenseData.ProdLicenses.Count; productIndex++)
            {
                uint productCode = _licenseData.ProdLicenses[productIndex].Product.ProductCode;
                uint featureMap = _licenseData.ProdLicenses[productIndex].Product.FeatureMap;
                uint serial = _licenseData.ProdLicenses[productIndex].Product.BoxSerial;
                uint mask = _licenseData.ProdLicenses[productIndex].Product.BoxMask;
                if (
                    CompareLiNo(_licenseData.ProdLicenses[productIndex].Product.LiNo, license.LiNo)
                    && productCode == license.ProductCode
                    && featureMap == license.FeatureMap
                    && serial == container.Serial
                    && mask == container.Mask
                    )
                    return productIndex;
            }
            return -1;
        }

        /// <summary>
        /// Ascending order for direction of zero or less, descending for direction above zero.
        /// Example: moving rows 2 and 3 down handles 3→4 first and then 2→3; in ascending order, 2
        /// would take slot 3 and the item now at 3 would then be moved.
        /// </summary>
        public List<int> GetSelectedProductIndexes(int direction = 1)
        {
            // Collect selected product indexes
            List<int> selectedProdIndexes = new List<int>();

            for (int prodIdx = 0; prodIdx < _licenseData.ProdLicenses.Count; prodIdx++)
            {
                if (_licenseData.ProdLicenses[prodIdx].Selected)
                {
                    selectedProdIndexes.Add(prodIdx);
                }
            }

            // Reverse for moving down, in order to pass already moved license when moving multiple licenses.
            selectedProdIndexes.Sort();
            if (direction > 0)
            {
                selectedProdIndexes.Reverse();
            }

            return selectedProdIndexes;
        }

        /// <summary>
        /// Rejects indexes outside the list and indexes of demo or uni entries, so neither can be a
        /// move target or a SetUsable target.
        /// </summary>
        private bool IsValidProdLicIndex(int rowIdx)
        {
            bool ret = Enumerable.Range(0, _licenseData.ProdLicenses.Count).Contains(rowIdx);

            // Demo licenses shall be at the end of the list, so don't allow more search for its index.
            if (ret && Definitions.IsDemoOrUniActId(_licenseData.ProdLicenses[rowIdx].ActId))
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Retrieve runs first so that the grid's check boxes decide which products move. If any
        /// selected product is a demo or uni entry, nothing moves and the rows are not republished.
        /// </summary>
        public void MoveSelectedProducts(int direction, bool toBorder = false)
        {
            Retrieve();

            List<int> destIds = new List<int>();

            int destRowIdx = 0;
            if (toBorder)
            {
                // For toBorder the first target is the top (0) or the last list index; each
                // further item is then placed one step inward.
                destRowIdx = direction < 0 ? 0 : _licenseData.ProdLicenses.Count - 1;
            }

            // Demo licenses shall always be at the end of the list, if a demo license is involved, then deny moving
            foreach (int prodIdx in GetSelectedProductIndexes(direction))
            {
                if (Definitions.IsDemoOrUniActId(_licenseData.ProdLicenses[prodIdx].ActId))
                {
                    return;
                }
            }

            var sources = GetSelectedProductIndexes(direction);
            foreach (int prodIdx in sources)
            {
                if (!toBorder)
                {
                    // Example: direction -1 at index 3 targets index 2.
                    destRowIdx = prodIdx + direction;
                }

                // Check if destination is a demo license
                if (destRowIdx >= 0 && destRowIdx < _licenseData.ProdLicenses.Count &&
                    Definitions.IsDemoOrUniActId(_licenseData.ProdLicenses[destRowIdx].ActId))
                {
                    destRowIdx--;
                }

                // Check validity of product target index.

                if (IsValidProdLicIndex(destRowIdx) && !destIds.Contains(destRowIdx))
                {
                    // Move license in collection
                    ProductLicense prodLicense = _licenseData.ProdLicenses[prodIdx];
                    _licenseData.ProdLicenses.RemoveAt(prodIdx);
                    _licenseData.ProdLicenses.Insert(destRowIdx, prodLicense);

                    destIds.Add(destRowIdx);
                }
                else
                {
                    destIds.Add(
                        prodIdx); // Add dest id from source, because of no moving; id of source it is the correct id, too.
                }

                // Example: three selected products sent to the top land at 0, 1 and 2. Because
                // they are handled in ascending order, each removal and insert leaves the indexes
                // of the remaining selected products unchanged.
                if (toBorder)
                {
                    destRowIdx -= direction;
                }
            }

            Publish(false);
        }

        /// <summary>
        /// Example: extension "xml" with filter 0 from LicenseAdmin gives "~licenses.xml"; filter
        /// 12 when not opened from LicenseAdmin gives "licenses12.xml".
        /// </summary>
        private static string GetLicensesPath(string appDataPath, string extension, uint moduleCodeFilter, bool opendFromLicenseAdmin)
        {
            string filename = opendFromLicenseAdmin ? "~licenses" : "licenses";
            string name = moduleCodeFilter == 0
                ? $"{filename}.{extension}"
                : $"{filename}{moduleCodeFilter}.{extension}";
            return Path.Combine(appDataPath, name);
        }

        public static string LicensesXmlPath(string appDataPath, uint moduleCodeFilter, bool openedFromLicenseAdmin)
        {
            return GetLicensesPath(appDataPath, "xml", moduleCodeFilter, openedFromLicenseAdmin);
        }

        public static string LicensesCryptedPath(string appDataPath, uint moduleCodeFilter, bool openedFromLicenseAdmin)
        {
            return GetLicensesPath(appDataPath, "data", moduleCodeFilter, openedFromLicenseAdmin);
        }

        /// <summary>
        /// Returns false when the path lies under ProgramData and the user is not an administrator,
        /// or when an exception is thrown while writing. An error string left after both write
        /// attempts is only shown in a message box, and the method still goes on to write the names
        /// file and return true.
        /// </summary>
        public bool WriteLicensesToCryptedFile(CmManager cmMgr, ProductFilter baseProduct, string appDataPath, uint moduleCodeFilter, bool openedFromLicenseAdmin)
        {
            uint productCode = baseProduct.ProductCode;
            Logger log = new Logger(baseProduct.ProductIntName);
            log.Info("WriteLicensesToCryptedFile...");
            log.Info("   Try to store license.data to: " + LicensesDataPath);

            // Set standard path
            LicensesDataPath = LicensesCryptedPath(appDataPath, moduleCodeFilter, openedFromLicenseAdmin);

            if (StoredInProgDataPath() && (!Misc.UserIsAnAdmin()))
            {
                log.Info("WriteLicensesToCryptedFile... FAILED (Problem with the location or access right ");
                return false;
            }
            else
            {
                log.Info("WriteLicensesToCryptedFile... SUCCESS");
            }

            // Selected flags are taken from the grid before demo entries are removed from the
            // list.
            Retrieve(); // Avoid retrieving later after removal of current element by calling Retrieve here.

            try
            {
                string directoryName = Path.GetDirectoryName(LicensesDataPath);
                if (directoryName != null)
                {
                    if (!Directory.Exists(directoryName))
                    {
                        Directory.CreateDirectory(directoryName);
                    }
                }

                // Move demo license to last, because this is launched by LicenseAdmin websetup script and will fail on a demo license
                List<ProductLicense> moveDemoLicenseBack = new List<ProductLicense>();
                // Demo and uni entries are taken out of the list for the encrypted write and
                // appended again afterwards, in reverse order because they are collected from the
                // back.
                for (int i = _licenseData.ProdLicenses.Count - 1; i >= 0; i--)
                {
                    if (Definitions.IsDemoOrUniActId(_licenseData.ProdLicenses[i].ActId))
                    {
                        moveDemoLicenseBack.Add(_licenseData.ProdLicenses[i]);
                        _licenseData.ProdLicenses.RemoveAt(i);
                    }
                }


                // first save licensenames which are bound to specific codemeter-ticket, after that save license
                string err = _licenseData.WriteLicensesToEncryptedFile(cmMgr, productCode, LicensesDataPath, LicensesXmlPath(appDataPath, moduleCodeFilter, openedFromLicenseAdmin)); // AppData

                // On failure, fall back to the Suite-license
                if (!string.IsNullOrEmpty(err))
                {
                    err = _licenseData.WriteLicensesToEncryptedFile(cmMgr, StaticProductInformation.Suite.ProductCode, LicensesDataPath, LicensesXmlPath(appDataPath, moduleCodeFilter, openedFromLicenseAdmin)); // AppData
                }
                if (!string.IsNullOrEmpty(err))
                {
                    Misc.ShowMessageBoxWithOwner(Owner, err, Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, log);
                }

                // Add demo licence again to collection. Since the collection cannot be restored this is ok.
                _licenseData.ProdLicenses.AddRange(moveDemoLicenseBack);
            }
            catch (Exception e)
            {
                // On an exception, the message box appears only with WithGui; the method returns
                // false and the names file is not written.
                if (WithGui)
                {
                    Misc.ShowMessageBoxWithOwner(Owner, string.Format(Resources.MsgBoxText_cannot_write_licenses, LicensesDataPath, e.Message), Resources.MsgBoxCaption_Std, MessageBoxIcon.Error, log);
                }
                return false;
            }

            Retrieve(); // Works because moveDemoLicenseBack re-added.

            // Only products with a user-defined name get an entry. Each entry stores feature map,
            // server, bound license name and serial, and goes to the names file next to the
            // trimmed app-data path.
            LicenseNamesConfig config = new LicenseNamesConfig
            {
                ProductNameItems = new List<ProductNameItem>()
            };

            foreach (ProductLicense productLicense in _licenseData.ProdLicenses)
            {
                if (string.IsNullOrEmpty(productLicense.Product.UserDefinedLicenseName))
                    continue;
                ProductNameItem item = new ProductNameItem
                {
                    FeatureMap = productLicense.Product.FeatureMap,
                    LicenseServer = productLicense.Product.Server,
                    LicenseName = productLicense.Product.BoundLicenseName,
                    Serial = productLicense.Product.BoxSerial
                };

                config.ProductNameItems.Add(item);
            }

            LicenseNamesConfig.WriteConfig(GetLicensesNamesFilePath(appDataPath), config);
            return true;
        }

        public static string GetRelativePath(string baseDir, string fullPath)
        {
            // Without a trailing backslash, Uri would treat the last folder as a file and build
            // the relative path from its parent. Example: "C:\A" and "C:\A\B\c.xml" give
            // "B\c.xml"; escaped characters such as %20 are turned back into spaces.
            if (!baseDir.EndsWith("\\"))
                baseDir += "\\";
            Uri baseUri = new Uri(baseDir);
            Uri fullUri = new Uri(fullPath);

            return Uri.UnescapeDataString(baseUri.MakeRelativeUri(fullUri).ToString()).Replace("/", "\\");
        }

        public static string GetLicenseFilePath(string appDataPath, uint moduleCodeFilter, bool openedfromlicenseAdmin)
        {
            return LicensesCryptedPath(appDataPath, moduleCodeFilter, openedfromlicenseAdmin);  // Look at AppData path
        }

        private static string TrimTrailingDigits(string path)
        {
            // A lazy prefix, optional whitespace, then digits at the end. Example: "C:\Data\App
            // 12" and "C:\Data\App12" both give "C:\Data\App". A path that does not end in a
            // digit, or that is nothing but digits, is returned unchanged.
            Regex regex = new Regex(@"(.+?)\s*\d+$");
            Match match = regex.Match(path);
            if (match.Success)
                return match.Groups[1].Value;

            return path;
        }

        public static string GetLicensesNamesFilePath(string appDataPath)
        {
            // Paths that differ only by a trailing number therefore share one
            // LicenseNamesConfig.xml.
            return Path.Combine(TrimTrailingDigits(appDataPath), "LicenseNamesConfig.xml");
        }
        /// <summary>
        /// Plain string prefix test against the common application data folder; false while
        /// LicensesDataPath is unset.
        /// </summary>
        public bool StoredInProgDataPath()
        {
            string programDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            return (LicensesDataPath != null && LicensesDataPath.StartsWith(programDataPath));
        }

        public bool StoredInAppDataPath()
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            return (LicensesDataPath != null && LicensesDataPath.StartsWith(appDataPath));
        }

        /// <summary>
        /// Clears the rows and tries the current encrypted format first. On any exception it tries
        /// the 2015_01 format and sets RefreshNeeded. If that fails too, the data is reset to
        /// empty. Bound license names from the names file are then applied to the products that
        /// were loaded.
        /// </summary>
        public void ReadLicensesFromCryptedFile(CmManager cmMgr, ProductFilter baseProductFilter, string appDataPath, uint moduleCodeFilter, bool openedfromlicenseAdmin)
        {
            Clear();
            RefreshNeeded = false;
            LicensesDataPath = GetLicenseFilePath(appDataPath, moduleCodeFilter, openedfromlicenseAdmin);
            Logger log = new Logger(baseProductFilter.ProductIntName);

            if (string.IsNullOrEmpty(LicensesDataPath))
                return;

            try
            {
                bool crypted = _licenseData.ReadLicensesFromEncryptedFile(cmMgr, baseProductFilter, LicensesDataPath);
                Publish(false);
                if (WithGui)
                {
                    // A false result means the file was read in an older layout; the warning is
                    // gated by the static flag.
                    if (!crypted && _oldFormatShown == false)
                    {
                        Misc.ShowMessageBoxWithOwner(Owner, Resources.MsgBoxText_license_file_old_format, Resources.MsgBoxCaption_Std, MessageBoxIcon.Exclamation, log);
                        _oldFormatShown = true;
                    }
                }
            }
            catch
            {
                try
                {
                    _licenseData.ReadLicensesFromCryptedFile_2015_01(cmMgr, baseProductFilter.ProductCode, LicensesDataPath);
                    Publish(false);
                    RefreshNeeded = true;

                    if (WithGui)
                    {
                        // This warning is not gated by _oldFormatShown, so it appears on every
                        // fallback read.
                        Misc.ShowMessageBoxWithOwner(Owner, Resources.MsgBoxText_license_file_old_format, Resources.MsgBoxCaption_Std, MessageBoxIcon.Exclamation, log);
                    }
                }
                catch (Exception)
                {
                    // The rows were already cleared and Publish is not called here, so the grid
                    // stays empty and PublishedLicenses keeps its earlier value.
                    _licenseData = new LicenseData();
                }
            }

            string licenseNamesFilePath = GetLicensesNamesFilePath(appDataPath);
            log.Info($"LicensesNamesPath: {licenseNamesFilePath}");
            LicenseNamesConfig licenseNamesConfig = LicenseNamesConfig.ReadConfig(licenseNamesFilePath);
            if (licenseNamesConfig != null)
            {
                foreach (ProductLicense prodLicense in _licenseData.ProdLicenses)
                {
                    string licensename = LicenseNamesConfig.FindLicenseName(licenseNamesConfig, prodLicense);
                    if (!string.IsNullOrEmpty(licensename))
                    {
                        prodLicense.Product.BoundLicenseName = licensename;
                    }
                }
            }
        }

        private bool IsValidRowIndex(int rowIdx)
        {
            return Enumerable.Range(0, Count).Contains(rowIdx);
        }

        /// <summary>
        /// Counts one row per earlier product plus its module rows when shown, matching what
        /// Publish builds. Example: earlier products with 2 shown and 3 hidden modules put product
        /// 2 at row 1+2+1 = 4.
        /// </summary>
        public int GetProductRowIdx(int productIdx)
        {
            // Vorwegrechnen des letztendlich angezeigten Wertes
            int sumRows = 0;
            for (int i = 0; i < productIdx; i++)
            {
                sumRows++;

                if (_licenseData.ProdLicenses[i].Product.ShowModules)
                {
                    sumRows += _licenseData.ProdLicenses[i].Modules.Count;
                }
            }

            return sumRows;
        }

        /// <summary>
        /// Steps from rowIdx in the given direction until it finds a product row; returns -1 after
        /// leaving the valid row range. Going upward from a module row finds its own product.
        /// </summary>
        public int GetNearestProductRowIdx(int rowIdx, int direction = -1)
        {
            for (; IsValidRowIndex(rowIdx); rowIdx += direction)
            {
                if (((License)this[rowIdx]).IsProduct)
                {
                    return rowIdx;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the product row followed by its consecutive module rows, stopping at the next
        /// product row or at the end. skipProduct drops the first entry, the product row.
        /// </summary>
        public List<int> GetAllRowsOfProduct(int rowIdx, bool skipProduct = false)
        {
            List<int> result = new List<int>();

            // On Context-Menu event: Get product row idx of selected module or product.
            int productRowIdx = GetNearestProductRowIdx(rowIdx, -1);

            if (productRowIdx >= 0)
            {
                // Get module row idx + all other rows on left mouse click
                do
                {
                    result.Add(productRowIdx);
                    productRowIdx++;
                }

                while (productRowIdx < Count && ((License)this[productRowIdx]).IsModule);
            }

            if (skipProduct)
            {
                result.RemoveAt(0);
            }

            return result;
        }

        /// <summary>
        /// Only CmStatus changes; Usable flags stay as they are.
        /// </summary>
        public void SetNotAvailable()
        {
            foreach (ProductLicense productLicense in _licenseData.ProdLicenses)
            {
                productLicense.Product.CmStatus = LicenseStatus.NotAvailable;
            }
        }

        /// <summary>
        /// Retrieve first, then counts products whose IsUsableAndAvailable is true.
        /// </summary>
        public int GetUsableLicenseCount()
        {
            Retrieve();
            return _licenseData.ProdLicenses.Count(prodLic => prodLic.Product.IsUsableAndAvailable);
        }

        public int GetUsableLicenseCount(string mainVersion, bool betaDateHasNotPassed)
        {
            return GetUsableLicenseCount();
        }

        /// <summary>
        /// Touches only standard licenses: those not usable and available are cleared, and those
        /// still usable are cleared when CmManager reports that they act only as borrow servers
        /// (checked without the borrow-server flag).
        /// </summary>
        public void SetNotUsableLicense()
        {
            foreach (ProductLicense productLicense in _licenseData.ProdLicenses)
            {
                int borrowtType = productLicense.Product.LicenseType;
                if (borrowtType == (int)CmLicenseBorrowType.StandardLicense && !productLicense.Product.IsUsableAndAvailable)
                {
                    productLicense.Product.Usable = false;
                }
                if (borrowtType == (int)CmLicenseBorrowType.StandardLicense && productLicense.Product.Usable)
                {
                    CmManager cmManager = new CmManager(null);
                    productLicense.Product.Usable = !cmManager.ActAsBorrowServerOnly(productLicense.Product, false);
                }
            }
        }
        /// <summary>
        /// Only demo entries are set usable; no flag is cleared.
        /// </summary>
        public void SetDemoLicensesUsable()
        {
            foreach (ProductLicense productLicense in _licenseData.ProdLicenses)
            {
                if (Definitions.IsDemoActId(productLicense.ActId))
                    productLicense.Product.Usable = true;
            }
        }

        /// <summary>
        /// Only uni entries are set usable; no flag is cleared.
        /// </summary>
        public void SetUniLicensesUsable()
        {
            foreach (ProductLicense productLicense in _licenseData.ProdLicenses)
            {
                if (Definitions.IsUniActId(productLicense.ActId))
                    productLicense.Product.Usable = true;
            }
        }

        /// <summary>
        /// One entry per server, taken from the first usable and available product on it; later
        /// products on the same server are ignored.
        /// </summary>
        public Dictionary<string, Version> GetCodeMeterRuntimeVersionsPerServer()
        {
            Retrieve();
            Dictionary<string, Version> dict = new Dictionary<string, Version>();

            foreach (ProductLicense prodLic in _licenseData.ProdLicenses)
            {
                if (prodLic.Product.IsUsableAndAvailable && !dict.ContainsKey(prodLic.Product.Server))
                    dict.Add(prodLic.Product.Server, new Version(prodLic.Product.CMRuntimeVersionMajor, prodLic.Product.CMRuntimeVersionMinor));
            }

            return dict;
        }

        /// <summary>
        /// Steps run in this order: Retrieve; a direct start with exactly one product forces it
        /// usable; blacklisted containers clear Usable; standard licenses go through the same
        /// checks as SetNotUsableLicense, with checkBorrowServer passed on. The result wraps every
        /// product whose IsUsable is still true.
        /// </summary>
        public List<DRAVOLIALicensePath> GetUsableLicenses(bool checkBorrowServer, bool directStart, List<CmContainer> blacklistedContainer)
        {
            Retrieve();

            if (directStart && _licenseData.ProdLicenses.Count == 1)
            {
                _licenseData.ProdLicenses[0].Product.Usable = true;
            }

            if (blacklistedContainer != null)
            {
                foreach (ProductLicense prodLic in _licenseData.ProdLicenses)
                {
                    // A container matches when either its mask or its serial equals the product's.
                    CmContainer container = blacklistedContainer.Find(i => i.Mask == prodLic.Product.BoxMask || i.Serial == prodLic.Product.BoxSerial);
                    if (container != null)
                    {
                        prodLic.Product.Usable = false;
                    }
                }
            }

            foreach (ProductLicense productLicense in _licenseData.ProdLicenses)
            {
                int borrowtType = productLicense.Product.LicenseType;
                if (borrowtType == (int)CmLicenseBorrowType.StandardLicense && !productLicense.Product.IsUsableAndAvailable)
                {
                    productLicense.Product.Usable = false;
                }
                if (borrowtType == (int)CmLicenseBorrowType.StandardLicense && productLicense.Product.Usable)
                {
                    CmManager cmManager = new CmManager(null);
                    productLicense.Product.Usable = !cmManager.ActAsBorrowServerOnly(productLicense.Product, checkBorrowServer);
                }
            }

            return _licenseData.ProdLicenses.Where(prodLic => prodLic.Product.IsUsable).Select(prodLic => new DRAVOLIALicensePath(prodLic)).ToList();
        }
    }
}
