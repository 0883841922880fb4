/*
 * Keeps the local SQLite database in step with a prebuilt database shipped inside the app package,
 * and keeps a downloaded image folder current. UpgradeTablesIfNecessary copies the packaged file
 * into app data and reads its TableVersion rows. For each table whose stored version is missing or
 * lower, it runs the matching Save method and then records the packaged version. Save methods read
 * rows from the copy through _initialDatabaseConnection and write them through the injected
 * repositories or raw SQL on _connection. Image state is kept in a separate version row, a
 * settings flag and DataCache, and a connectivity handler retries downloads that could not finish.
 */
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Models.Localisation;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using quasaBex.SewingAssistant.Services;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace quasaBex.SewingAssistant.Repository
{
    
    /// <summary>
    /// Holds two connections: one to the live database at Constants.DatabasePath and one to the
    /// working copy of the packaged database. Construction creates the live schema synchronously.
    /// Content and image work happens only when UpgradeTablesIfNecessary or CacheImagesIfNecessary
    /// is awaited, or when a subscribed connectivity event fires.
    /// </summary>
    public class DatabaseSetup : IDatabaseSetup, IDisposable
    {
        /// <summary>
        /// Set only after DisposeAsync has closed both connections, so any later Dispose or
        /// DisposeAsync returns at once instead of closing them again.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Guard for Connectivity_ConnectivityChanged, changed only through Interlocked. 0 means no
        /// background image download is running and 1 means one is; the handler claims it with
        /// CompareExchange and its ContinueWith sets it back to 0.
        /// </summary>
        private int _isImageDownloadRunning;
        /// <summary>
        /// Live database connection; every raw SQL statement in the mapping, details and
        /// localisation methods runs on it, alongside the writes made through the injected
        /// repositories.
        /// </summary>
        private SQLite.SQLiteAsyncConnection _connection { get; }
        /// <summary>
        /// Connection to the copy in app data, used here only for reads, and only meaningful after
        /// CopyDatabase has written the file during the current UpgradeTablesIfNecessary run.
        /// </summary>
        private SQLite.SQLiteAsyncConnection _initialDatabaseConnection { get; }
        /// <summary>
        /// Stores one row per table name with the version last applied; UpgradeTablesIfNecessary
        /// compares these rows with the copy's rows to decide which tables to refresh.
        /// </summary>
        private ITableVersionsRepository _tableVersionsRepo { get; }
        private IMachineRepository _machineRepo { get; }
        private IAccessoryRepository _accessoryRepo { get; }
        private IFabricRepository _fabricRepo { get; }
        private IFAQRepository _faqRepo { get; }
        private ILearningRepository _learningRepo { get; }
        private IPartListRepository _partListRepo { get; }
        private IStitchRepository _stitchRepository { get; }
        private ITechniqueRepository _techniqueRepo { get; }
        private IAdvancedTechniqueRepository _advancedTechniqueRepo { get; }
        private IAdvancedFeatureRepository _advancedFeatureRepo { get; }
        /// <summary>
        /// Source of the persistent image flag and target image version, and of SelectedMachineId,
        /// which SaveMachineTable may rewrite when it repairs a machine ID.
        /// </summary>
        private ISettingsService _settingsService;

        private const Int32 STARTING_INDEX = 0;

        /// <summary>
        /// Each member name, taken through nameof, is the exact TableName string stored in
        /// TableVersion rows, so renaming a member changes which rows the switch and the image
        /// lookups match. The numeric values play no part in those comparisons.
        /// SewingAssistantImages has no table of its own and only names the image version row.
        /// </summary>
        private enum _tables
        {
            Machine = 0,
            Fabric = 1,
            FAQ = 2,
            Learning = 3,
            Stitch = 4,
            PartList = 5,
            Technique = 6,
            Accessory = 7,
            AdvancedTechnique = 8,
            AdvancedFeature = 9,
            TechniqueDetails = 10,
            MachineFabric = 11,
            MachineFAQ = 12,
            MachineLearning = 13,
            MachinePartList = 14,
            MachineTechnique = 15,
            MachineStitch = 16,
            MachineAccessory = 17,
            MachineAdvancedTechnique = 18,
            MachineAdvancedFeature = 19,
            AccessoryLocalisation = 20,
            AdvancedFeatureLocalisation = 21,
            AdvancedTechniqueLocalisation = 22,
            FabricLocalisation = 23,
            FAQLocalisation = 24,
            LearningLocalisation = 25,
            PartListLocalisation = 26,
            StitchLocalisation = 27,
            TechniqueLocalisation = 28,
            SewingAssistantImages = 29
        }

        /// <summary>
        /// The same name is used for the asset inside the app package and for the copy written to
        /// FileSystem.AppDataDirectory; the constructor, CopyDatabase and DeleteDatabase all build
        /// the path from it, so they must agree.
        /// </summary>
        private readonly string _initialDatabaseName = "SewingAssistentInitialDatabase.db3";

        public DatabaseSetup(
            ITableVersionsRepository tableVersionsRepo,
            IMachineRepository machineRepo,
            IAccessoryRepository accessoryRepo,
            IFabricRepository fabricRepo,
            IFAQRepository faqRepo,
            ILearningRepository learningRepo,
            IPartListRepository partListRepo,
            IStitchRepository stitchRepository,
            ITechniqueRepository techniqueRepo,
            IAdvancedTechniqueRepository advancedTechniqueRepo,
            IAdvancedFeatureRepository advancedFeatureRepo,
            ISettingsService settingsService)
        {
            // The second argument is sqlite-net's storeDateTimeAsTicks flag.
            _connection = new SQLite.SQLiteAsyncConnection(Constants.DatabasePath, true);
            // The first upgrade runs as soon as this setup exists: its tables are there before it.
            _connection.CreateTableAsync<TableVersion>().Wait();
            // Each call blocks the constructing thread until sqlite-net has made sure the table
            // for that model exists. Any failure surfaces from Wait as an AggregateException out
            // of the constructor. The list covers TableVersion and every enum member except
            // SewingAssistantImages.
            _connection.CreateTableAsync<Machine>().Wait();
            _connection.CreateTableAsync<Fabric>().Wait();
            _connection.CreateTableAsync<FAQ>().Wait();
            _connection.CreateTableAsync<Learning>().Wait();
            _connection.CreateTableAsync<Stitch>().Wait();
            _connection.CreateTableAsync<PartList>().Wait();
            _connection.CreateTableAsync<Technique>().Wait();
            _connection.CreateTableAsync<Accessory>().Wait();
            _connection.CreateTableAsync<AdvancedTechnique>().Wait();
            _connection.CreateTableAsync<AdvancedFeature>().Wait();
            _connection.CreateTableAsync<TechniqueDetails>().Wait();
            _connection.CreateTableAsync<MachineAccessory>().Wait();
            _connection.CreateTableAsync<MachineFabric>().Wait();
            _connection.CreateTableAsync<MachineFAQ>().Wait();
            _connection.CreateTableAsync<MachineLearning>().Wait();
            _connection.CreateTableAsync<MachinePartList>().Wait();
            _connection.CreateTableAsync<MachineTechnique>().Wait();
            _connection.CreateTableAsync<MachineStitch>().Wait();
            _connection.CreateTableAsync<MachineAdvancedTechnique>().Wait();
            _connection.CreateTableAsync<MachineAdvancedFeature>().Wait();
            _connection.CreateTableAsync<AccessoryLocalisation>().Wait();
            _connection.CreateTableAsync<AdvancedFeatureLocalisation>().Wait();
            _connection.CreateTableAsync<AdvancedTechniqueLocalisation>().Wait();
            _connection.CreateTableAsync<FabricLocalisation>().Wait();
            _connection.CreateTableAsync<FAQLocalisation>().Wait();
            _connection.CreateTableAsync<LearningLocalisation>().Wait();
            _connection.CreateTableAsync<PartListLocalisation>().Wait();
            _connection.CreateTableAsync<StitchLocalisation>().Wait();
            _connection.CreateTableAsync<TechniqueLocalisation>().Wait();
            // Points at the copy's path in app data; the file there is written by CopyDatabase on
            // each UpgradeTablesIfNecessary run and removed by DeleteDatabase when that run ends
            // without an exception.
            _initialDatabaseConnection = new SQLite.SQLiteAsyncConnection(Path.Combine(FileSystem.AppDataDirectory, _initialDatabaseName), true);


            // Repositories are stored as given; none are used until an upgrade or image method
            // runs.
            _tableVersionsRepo = tableVersionsRepo;
            _machineRepo = machineRepo;
            _accessoryRepo = accessoryRepo;
            _fabricRepo = fabricRepo;
            _faqRepo = faqRepo;
            _learningRepo = learningRepo;
            _partListRepo = partListRepo;
            _stitchRepository = stitchRepository;
            _techniqueRepo = techniqueRepo;
            _advancedTechniqueRepo = advancedTechniqueRepo;
            _advancedFeatureRepo = advancedFeatureRepo;
            _settingsService = settingsService;
        }

        // -----------------------
        // For proper async disposal pattern:
        public async Task DisposeAsync()
        {
            if (_disposed)
                return;

            if (_connection != null)
                await _connection.CloseAsync().ConfigureAwait(false);

            if (_initialDatabaseConnection != null)
                await _initialDatabaseConnection.CloseAsync().ConfigureAwait(false);

            _disposed = true;
        }

        public void Dispose()
        {
            // Blocks until DisposeAsync finishes; GetAwaiter().GetResult() rethrows a close
            // failure as the original exception rather than wrapping it in an AggregateException.
            this.DisposeAsync().GetAwaiter().GetResult();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Full content migration in a fixed order: copy the package database, compare versions,
        /// refresh outdated tables, flag images, fetch images, delete the copy. Any exception stops
        /// the run at that point and is only logged, so the caller's await completes normally
        /// whatever happened.
        /// </summary>
        public async Task UpgradeTablesIfNecessary()
        {
            try
            {
                //Copy database to clean up data a bit
                await CopyDatabase();

                //Get values from initial database
                var initialDatabaseTableVersions = await _initialDatabaseConnection.Table<TableVersion>().ToListAsync();

                //Determine if the current TableVersions entry matches what is initially in the database, if not save the results of the initial database to the real database
                foreach (TableVersion initialDatabaseTableVersion in initialDatabaseTableVersions)
                {
                    // Images are not a table, so their version row is skipped here and compared
                    // separately after the loop.
                    if (initialDatabaseTableVersion.TableName == nameof(DatabaseSetup._tables.SewingAssistantImages))
                        continue;

                    // A null result means the table has never been recorded in the live database.
                    var databaseTableVersion = await _tableVersionsRepo.GetByTableName(initialDatabaseTableVersion.TableName);
                    // Example: stored 3 and packaged 4 triggers a refresh; stored 4 with packaged
                    // 4 or 3 is skipped; a missing stored row triggers a refresh, which is what
                    // happens for every table on first run.
                    if (databaseTableVersion == null || databaseTableVersion.VersionNumber < initialDatabaseTableVersion.VersionNumber)
                    {
                        // Each case matches an enum name through nameof; a TableName with no
                        // matching enum member falls to default.
                        switch (initialDatabaseTableVersion.TableName)
                        {
                            case nameof(DatabaseSetup._tables.Machine):
                                await SaveMachineTable();
                                break;
                            case nameof(DatabaseSetup._tables.Fabric):
                                await SaveFabricTable();
                                break;
                            case nameof(DatabaseSetup._tables.FAQ):
                                await SaveFAQTable();
                                break;
                            case nameof(DatabaseSetup._tables.Learning):
                                await SaveLearningTable();
                                break;
                            case nameof(DatabaseSetup._tables.Stitch):
                                await SaveStitchTable();
                                break;
                            case nameof(DatabaseSetup._tables.PartList):
                                await SavePartListTable();
                                break;
                            case nameof(DatabaseSetup._tables.Technique):
                                await SaveTechniqueTable();
                                break;
                            case nameof(DatabaseSetup._tables.AdvancedTechnique):
                                await SaveAdvancedTechniqueTable();
                                break;
                            case nameof(DatabaseSetup._tables.AdvancedFeature):
                                await SaveAdvancedFeatureTable();
                                break;
                            case nameof(DatabaseSetup._tables.Accessory):
                                await SaveAccessoryTable();
                                break;
                            case nameof(DatabaseSetup._tables.TechniqueDetails):
                                await SaveTechniqueDetailsTable();
                                break;
                            case nameof(DatabaseSetup._tables.MachineFabric):
                                await SaveMachineFabricTable();
                                break;
                            case nameof(DatabaseSetup._tables.MachineFAQ):
                                await SaveMachineFAQTable();
                                break;
                            case nameof(DatabaseSetup._tables.MachineLearning):
                                await SaveMachineLearningTable();
                                break;
                            case nameof(DatabaseSetup._tables.MachinePartList):
                                await SaveMachinePartListTable();
                                break;
                            case nameof(DatabaseSetup._tables.MachineTechnique):
                                await SaveMachineTechniqueTable();
                                break;
                            case nameof(DatabaseSetup._tables.MachineStitch):
                                await SaveMachineStitchTable();
                                break;
                            case nameof(DatabaseSetup._tables.MachineAccessory):
                                await SaveMachineAccessoryTable();
                                break;
                            case nameof(DatabaseSetup._tables.MachineAdvancedTechnique):
                                await SaveMachineAdvancedTechniqueTable();
                                break;
                            case nameof(DatabaseSetup._tables.MachineAdvancedFeature):
                                await SaveMachineAdvancedFeatureTable();
                                break;
                            case nameof(DatabaseSetup._tables.AccessoryLocalisation):
                                await SaveAccessoryLocalisationTable();
                                break;
                            case nameof(DatabaseSetup._tables.AdvancedFeatureLocalisation):
                                await SaveAdvancedFeatureLocalisationTable();
                                break;
                            case nameof(DatabaseSetup._tables.AdvancedTechniqueLocalisation):
                                await SaveAdvancedTechniqueLocalisationTable();
                                break;
                            case nameof(DatabaseSetup._tables.FabricLocalisation):
                                await SaveFabricLocalisationTable();
                                break;
                            case nameof(DatabaseSetup._tables.FAQLocalisation):
                                await SaveFAQLocalisationTable();
                                break;
                            case nameof(DatabaseSetup._tables.LearningLocalisation):
                                await SaveLearningLocalisationTable();
                                break;
                            case nameof(DatabaseSetup._tables.PartListLocalisation):
                                await SavePartListLocalisationTable();
                                break;
                            case nameof(DatabaseSetup._tables.StitchLocalisation):
                                await SaveStitchLocalisationTable();
                                break;
                            case nameof(DatabaseSetup._tables.TechniqueLocalisation):
                                await SaveTechniqueLocalisationTable();
                                break;
                            default:
                                // Only logs. The code after the switch still records the packaged
                                // version for that unknown name, so the same row is not reported
                                // again on the next run.
                                Console.WriteLine("Error : Trying to update unknown table");
                                break;
                        }
                        // Reached only after the Save method returned. If it threw, the catch
                        // below skips this step, the stored version stays old, and the table is
                        // refreshed again on the next run.
                        if (databaseTableVersion == null)
                        {
                            // A new version row copies TableName, VersionNumber and FileName from
                            // the packaged row and stamps LastUpdated with the current Unix time
                            // in milliseconds.
                            databaseTableVersion = new TableVersion
                            {
                                TableName = initialDatabaseTableVersion.TableName,
                                VersionNumber = initialDatabaseTableVersion.VersionNumber,
                                FileName = initialDatabaseTableVersion.FileName,
                                LastUpdated = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                            };
                            await _tableVersionsRepo.AddTableVersion(databaseTableVersion);
                        }
                        else
                        {
                            // An existing row keeps its stored FileName; only VersionNumber and
                            // LastUpdated change.
                            databaseTableVersion.VersionNumber = initialDatabaseTableVersion.VersionNumber;
                            databaseTableVersion.LastUpdated = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                            await _tableVersionsRepo.UpdateTableVersion(databaseTableVersion);
                        }
                    }
                }

                // Reached only when every table refresh above succeeded; an earlier exception
                // skips the image check for this run.
                var currentImagesVersion = await _tableVersionsRepo.GetByTableName(nameof(DatabaseSetup._tables.SewingAssistantImages));
                var initialImageVersion = initialDatabaseTableVersions.Where(t => t.TableName == nameof(DatabaseSetup._tables.SewingAssistantImages)).FirstOrDefault();
                // Cases: packaged 5 and stored 4 sets the flags. Packaged 5 with no stored row is
                // not flagged by the version test and is caught only by the folder test. A missing
                // image folder sets the flags whatever the versions. When nothing matches, flags
                // left by an earlier launch are not touched.
                if ((initialImageVersion != null && currentImagesVersion != null && initialImageVersion.VersionNumber > currentImagesVersion.VersionNumber) || !Directory.Exists(Constants.SewingAssistantImageFolderPath))
                {
                    // The settings flag persists across launches and DataCache holds the same
                    // value in memory; both are set together here and cleared together after a
                    // successful download.
                    _settingsService.IsImageUpdateNeeded = true;
                    DataCache.IsImageUpdateNeeded = true;
                    // The target version is kept in settings now and written to the image
                    // TableVersion row only after files are on disk; with no packaged image row it
                    // falls back to 1.
                    _settingsService.SewingAssistantImagesVersion = initialImageVersion == null ? 1 : initialImageVersion.VersionNumber;
                }

                //Go Get Or Update the Images
                await CacheImagesIfNecessary();

                //Delete the old copied database
                DeleteDatabase();
            }
            catch(Exception ex)

            {
                // Failures from copying, reading, any table refresh or the image work all end here
                // and are written to the console; nothing is rethrown.
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Needs work when the settings flag is set or the image folder is missing. When online, it
        /// runs up to 30 download attempts; on success it records the image version and clears both
        /// flags. On failure or when offline, it subscribes the connectivity handler so a later
        /// network change retries.
        /// </summary>
        public async Task CacheImagesIfNecessary()
        {
            if (_settingsService.IsImageUpdateNeeded || !Directory.Exists(Constants.SewingAssistantImageFolderPath))
            {
                // Only full internet access counts; ConstrainedInternet, Local, None and Unknown
                // all take the else branch and wait for a connectivity change.
                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    // When every attempt fails, SaveImagesToCache spends about 90 seconds in
                    // delays alone, so this await can take minutes.
                    if (await SaveImagesToCache())
                    {
                        // Version bookkeeping for images: the row named SewingAssistantImages is
                        // created or updated with the version held in settings, and only after the
                        // download succeeded.
                        var tableVersion = await _tableVersionsRepo.GetByTableName(nameof(DatabaseSetup._tables.SewingAssistantImages));
                        if (tableVersion == null)
                        {
                            tableVersion = new TableVersion
                            {
                                TableName = nameof(DatabaseSetup._tables.SewingAssistantImages),
                                VersionNumber = _settingsService.SewingAssistantImagesVersion,
                                FileName = "",
                                LastUpdated = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                            };
                            await _tableVersionsRepo.AddTableVersion(tableVersion);
                        }
                        else
                        {
                            tableVersion.VersionNumber = _settingsService.SewingAssistantImagesVersion;
                            tableVersion.LastUpdated = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                            await _tableVersionsRepo.UpdateTableVersion(tableVersion);
                        }
                        // Cleared after the version row is saved; if saving throws, both flags
                        // stay set and the next call downloads again.
                        _settingsService.IsImageUpdateNeeded = false;
                        DataCache.IsImageUpdateNeeded = false;
                    }
                    else
                    {
                        // Each failed call adds another handler to the static event; the handler's
                        // Interlocked guard keeps the repeated events from starting overlapping
                        // downloads.
                        Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
                    }
                }
                else
                {
                    Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
                }
            }
        }

        /// <summary>
        /// Loads the persisted image flag from Preferences into DataCache, using false when the key
        /// is absent and true when reading throws. The method has no await, so it finishes
        /// synchronously.
        /// </summary>
        public async Task SetDataCahceVariable()
        {
            try
            {
                // Reads the IsSewingAssistantImageUpdateNeeded key directly from Preferences
                // rather than through _settingsService.
                DataCache.IsImageUpdateNeeded = Preferences.Get("IsSewingAssistantImageUpdateNeeded", false);
            }
            catch (Exception ex)
            {
                DataCache.IsImageUpdateNeeded = true;
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Full sync of Machine rows in three steps. First it repairs one known wrong ID, then it
        /// updates or adds every packaged machine while keeping the user's Selected value, and
        /// finally it deletes stored machines the package no longer lists. All three steps work
        /// from currentMachines, which is read once.
        /// </summary>
        private async Task SaveMachineTable()
        {
            var machines = await _initialDatabaseConnection.Table<Machine>().ToListAsync();
            var currentMachines = await _machineRepo.GetAll();

            //Handeling incorrect data
            var bugMachine = currentMachines.Where((m) => m.ID == "6868027376").FirstOrDefault();
            // Applies only when the live Machine table, as read above, still holds the wrong ID;
            // after one repair the lookup finds nothing on later runs.
            if(bugMachine != null)
            {
                // The primary key itself is rewritten with raw SQL, then the in-memory object is
                // changed to match, so the matching loop and the deletion step treat it under its
                // new ID.
                await _connection.ExecuteAsync("UPDATE [Machine] SET [ID] = '68027376' WHERE [ID] = '6868027376';");
                bugMachine.ID = "68027376";
                
                //Attempting to update cascading rows (when ID is update the corresponding rows don't update)
                await _connection.ExecuteAsync("UPDATE [MachineTechnique] SET [MachineID] = '68027376' WHERE [MachineID] = '6868027376';");
                await _connection.ExecuteAsync("UPDATE [MachineAccessory] SET [MachineID] = '68027376' WHERE [MachineID] = '6868027376';");
                await _connection.ExecuteAsync("UPDATE [MachineFAQ] SET [MachineID] = '68027376' WHERE [MachineID] = '6868027376';");
                await _connection.ExecuteAsync("UPDATE [MachineFabric] SET [MachineID] = '68027376' WHERE [MachineID] = '6868027376';");
                await _connection.ExecuteAsync("UPDATE [MachineLearning] SET [MachineID] = '68027376' WHERE [MachineID] = '6868027376';");
                await _connection.ExecuteAsync("UPDATE [MachinePartList] SET [MachineID] = '68027376' WHERE [MachineID] = '6868027376';");
                await _connection.ExecuteAsync("UPDATE [MachineStitch] SET [MachineID] = '68027376' WHERE [MachineID] = '6868027376';");
                
                //Set selected machine to new id if it's it
                if(_settingsService.SelectedMachineId == "6868027376")
                {
                    // Keeps the user's saved machine choice pointing at the renamed row, because
                    // the old ID no longer exists in the Machine table after the update above.
                    _settingsService.SelectedMachineId = "68027376";
                }
            }

            foreach (Machine machine in machines)
            {
                // The match is made against the list read before the ID rewrite. After a rename
                // the renamed entry in this list carries the new ID, so a renamed machine is
                // updated as existing.
                var currentMachine = currentMachines.Where((m) => m.ID == machine.ID).FirstOrDefault();
                //If already exists in the database
                if (currentMachine != null)
                {
                    // The packaged row carries no user state, so Selected is copied from the
                    // stored row before the whole row is written; without this every content
                    // update would reset the user's machine selection.
                    machine.Selected = currentMachine.Selected;
                    await _machineRepo.UpdateMachine(machine);
                }
                else
                {
                    // A packaged machine with no stored row is inserted as packaged, Selected
                    // included.
                    await _machineRepo.AddMachine(machine);
                }
            }

            //Remove any that we need to remove, because they are in the database but not in the provided data
            var idList = currentMachines.Select((s) => s.ID).Except(machines.Select((s) => s.ID)).ToList();
            foreach (string id in idList)
            {
                // The stored object is looked up again because DeleteMachine is given the whole
                // Machine, not just its ID.
                var machine = currentMachines.Where((s) => s.ID == id).FirstOrDefault();
                if (machine != null)
                {
                    await _machineRepo.DeleteMachine(machine);
                }
            }
        }

        /// <summary>
        /// Upsert only: each packaged accessory is looked up by ID one at a time, then updated or
        /// added. Stored accessories missing from the package stay in place, unlike in
        /// SaveMachineTable. N packaged rows cost N lookups plus N writes.
        /// </summary>
        private async Task SaveAccessoryTable()
        {
            var accessories = await _initialDatabaseConnection.Table<Accessory>().ToListAsync();

            foreach (var accessory in accessories)
            {
                var currentAccessory = await _accessoryRepo.GetAccessoryByID(accessory.ID);

                if (currentAccessory != null) 
                {
                    // The packaged object is written as a whole, so every column of the stored row
                    // takes the packaged value.
                    await _accessoryRepo.UpdateAccessory(accessory);
                }
                else
                {
                    await _accessoryRepo.AddAccessory(accessory);
                }
            }
        }

        /// <summary>
        /// Same per-row upsert as SaveAccessoryTable for fabrics; fabrics dropped from the package
        /// are not deleted.
        /// </summary>
        private async Task SaveFabricTable()
        {
            var fabrics = await _initialDatabaseConnection.Table<Fabric>().ToListAsync();

            foreach (var fabric in fabrics)
            {
                var currentFabric = await _fabricRepo.GetFabricByID(fabric.ID);
                if (currentFabric != null)
                {
                    await _fabricRepo.UpdateFabric(fabric);
                }
                else
                {
                    await _fabricRepo.AddFabric(fabric);
                }
            }
        }

        /// <summary>
        /// Same per-row upsert for FAQ rows; stored FAQs the package no longer lists remain.
        /// </summary>
        private async Task SaveFAQTable()
        {
            var faqs = await _initialDatabaseConnection.Table<FAQ>().ToListAsync();

            foreach (var faq in faqs)
            {
                var currentFAQ = await _faqRepo.GetFAQByID(faq.ID);
                if (currentFAQ != null)
                {
                    await _faqRepo.UpdateFAQ(faq);
                }
                else
                {
                    await _faqRepo.AddFAQ(faq);
                }
            }
        }

        /// <summary>
        /// Same three steps as SaveMachineTable, without the ID repair or the copying of user
        /// state. The stored list is read once, each packaged learning is updated or added, and
        /// stored IDs absent from the package are deleted. Per-machine progress is kept in
        /// MachineLearning, which SaveMachineLearningTable handles.
        /// </summary>
        private async Task SaveLearningTable()
        {
            var learnings = await _initialDatabaseConnection.Table<Learning>().ToListAsync();

            var currentLearnings = await _learningRepo.GetAll();

            foreach (Learning learning in learnings)
            {
                var currentLearning = currentLearnings.Where((l) => l.ID == learning.ID).FirstOrDefault();
                //If already exists in the database
                if (currentLearning != null)
                {
                    await _learningRepo.UpdateLearning(learning);
                }
                else
                {
                    await _learningRepo.AddLearning(learning);
                }
            }

            //Remove any that we need to remove, because they are in the database but not in the provided data
            var idList = currentLearnings.Select((s) => s.ID).Except(learnings.Select((s) => s.ID)).ToList();
            foreach (string id in idList)
            {
                var learning = currentLearnings.Where((s) => s.ID == id).FirstOrDefault();
                if (learning != null)
                {
                    await _learningRepo.DeleteLearning(learning);
                }
            }
        }

        /// <summary>
        /// Per-row upsert for part lists; no deletion step.
        /// </summary>
        private async Task SavePartListTable()
        {
            var partLists = await _initialDatabaseConnection.Table<PartList>().ToListAsync();

            foreach (PartList partList in partLists)
            {
                var currentPartList = await _partListRepo.GetPartListByID(partList.ID);
                if (currentPartList != null)
                {
                    await _partListRepo.UpdatePartList(partList);
                }
                else
                {
                    await _partListRepo.AddPartList(partList);
                }
            }
        }

        /// <summary>
        /// Full sync of stitches: one stored snapshot serves both the existence check and the
        /// deletion step, so stitches removed from the package are deleted from the live table.
        /// </summary>
        private async Task SaveStitchTable()
        {
            var stitches = await _initialDatabaseConnection.Table<Stitch>().ToListAsync();

            var currentStitch = await _stitchRepository.GetAll();

            foreach (Stitch stitch in stitches)
            {
                var currentMach = currentStitch.Where((s) => s.ID == stitch.ID).FirstOrDefault();
                //If already exists in the database
                if (currentMach != null)
                {
                    await _stitchRepository.UpdateStitch(stitch);
                }
                else
                {
                    await _stitchRepository.AddStitch(stitch);
                }
            }

            //Remove any that we need to remove, because they are in the database but not in the provided data
            var idList = currentStitch.Select((s) => s.ID).Except(stitches.Select((s) => s.ID)).ToList();
            foreach (string id in idList)
            {
                var stitch = currentStitch.Where((s) => s.ID == id).FirstOrDefault();
                if (stitch != null)
                {
                    await _stitchRepository.DeleteStitch(stitch);
                }
            }
        }

        /// <summary>
        /// Per-row upsert for techniques; stored techniques missing from the package remain, while
        /// their details rows are pruned separately by SaveTechniqueDetailsTable.
        /// </summary>
        private async Task SaveTechniqueTable()
        {
            var techniques = await _initialDatabaseConnection.Table<Technique>().ToListAsync();

            foreach (Technique technique in techniques)
            {
                var currentTechnique = await _techniqueRepo.GetTechniqueByID(technique.ID);
                if (currentTechnique != null)
                {
                    await _techniqueRepo.UpdateTechnique(technique);
                }
                else
                {
                    await _techniqueRepo.AddTechnique(technique);
                }
            }
        }

        /// <summary>
        /// Full sync of advanced techniques against one stored snapshot: packaged rows are updated
        /// or added and stored IDs absent from the package are deleted.
        /// </summary>
        private async Task SaveAdvancedTechniqueTable()
        {
            var advancedTechniques = await _initialDatabaseConnection.Table<AdvancedTechnique>().ToListAsync();

            var currentAdvancedTechniques = await _advancedTechniqueRepo.GetAll();

            foreach (AdvancedTechnique advancedTechnique in advancedTechniques)
            {
                var currentAvTech = currentAdvancedTechniques.Where((s) => s.ID == advancedTechnique.ID).FirstOrDefault();
                //If already exists in the database
                if (currentAvTech != null)
                {
                    await _advancedTechniqueRepo.UpdateAdvancedTechnique(advancedTechnique);
                }
                else
                {
                    await _advancedTechniqueRepo.AddAdvancedTechnique(advancedTechnique);
                }
            }

            //Remove any that we need to remove, because they are in the database but not in the provided data
            var idList = currentAdvancedTechniques.Select((s) => s.ID).Except(advancedTechniques.Select((s) => s.ID)).ToList();
            foreach (string id in idList)
            {
                var advancedTechnique = currentAdvancedTechniques.Where((s) => s.ID == id).FirstOrDefault();
                if (advancedTechnique != null)
                {
                    await _advancedTechniqueRepo.DeleteAdvancedTechnique(advancedTechnique);
                }
            }
        }

        /// <summary>
        /// Full sync of advanced features, following the same steps as SaveAdvancedTechniqueTable.
        /// </summary>
        private async Task SaveAdvancedFeatureTable()
        {
            var advancedFeatures = await _initialDatabaseConnection.Table<AdvancedFeature>().ToListAsync();

            var currentAdvancedFeatures = await _advancedFeatureRepo.GetAll();

            foreach (AdvancedFeature advancedFeature in advancedFeatures)
            {
                var currentAvTech = currentAdvancedFeatures.Where((s) => s.ID == advancedFeature.ID).FirstOrDefault();
                //If already exists in the database
                if (currentAvTech != null)
                {
                    await _advancedFeatureRepo.UpdateAdvancedFeature(advancedFeature);
                }
                else
                {
                    await _advancedFeatureRepo.AddAdvancedFeature(advancedFeature);
                }
            }

            //Remove any that we need to remove, because they are in the database but not in the provided data
            var idList = currentAdvancedFeatures.Select((s) => s.ID).Except(advancedFeatures.Select((s) => s.ID)).ToList();
            foreach (string id in idList)
            {
                var advancedFeature = currentAdvancedFeatures.Where((s) => s.ID == id).FirstOrDefault();
                if (advancedFeature != null)
                {
                    await _advancedFeatureRepo.DeleteAdvancedFeature(advancedFeature);
                }
            }
        }

        /// <summary>
        /// Insert-only sync of machine–accessory pairs: a pair is inserted when the live table has
        /// no row with the same MachineID and AccessoryID. Pairs dropped from the package are not
        /// deleted, and nothing else is written.
        /// </summary>
        private async Task SaveMachineAccessoryTable()
        {
            var machineAccessories = await _initialDatabaseConnection.Table<MachineAccessory>().ToListAsync();

            foreach (var machineAccessory in machineAccessories)
            {
                var currentMapping = await _connection.QueryAsync<MachineAccessory>("SELECT MachineID, AccessoryID FROM MachineAccessory WHERE MachineID=? AND AccessoryID=?", machineAccessory.MachineID, machineAccessory.AccessoryID);

                // The existence query reads the live table for every pair, so a pair listed twice
                // in the package finds the row inserted a moment earlier and is not inserted
                // again.
                if (currentMapping == null || currentMapping.Count() <= 0)
                {
                    //Mapping doesn't exist in the database yet
                    var sqlQuery2 = "INSERT INTO MachineAccessory(MachineID, AccessoryID) VALUES (?, ?);";
                    await _connection.ExecuteAsync(sqlQuery2, machineAccessory.MachineID, machineAccessory.AccessoryID);
                }
            }
        }

        /// <summary>
        /// Insert-only sync of machine–fabric pairs with a live existence query per pair; stored
        /// pairs absent from the package remain.
        /// </summary>
        private async Task SaveMachineFabricTable()
        {
            var machineFabrics = await _initialDatabaseConnection.Table<MachineFabric>().ToListAsync();

            foreach (var machineFabric in machineFabrics)
            {
                var currentMapping = await _connection.QueryAsync<MachineFabric>("SELECT MachineID, FabricID FROM MachineFabric WHERE MachineID=? AND FabricID=?", machineFabric.MachineID, machineFabric.FabricID);

                if (currentMapping == null || currentMapping.Count() <= 0)
                {
                    //Mapping doesn't exist in the database yet
                    var sqlQuery2 = "INSERT INTO MachineFabric(MachineID, FabricID) VALUES (?, ?);";
                    await _connection.ExecuteAsync(sqlQuery2, machineFabric.MachineID, machineFabric.FabricID);
                }
            }
        }

        /// <summary>
        /// Insert-only sync of machine–FAQ pairs, checked against the live table one pair at a
        /// time.
        /// </summary>
        private async Task SaveMachineFAQTable()
        {
            var machineFAQs = await _initialDatabaseConnection.Table<MachineFAQ>().ToListAsync();

            foreach (var machineFAQ in machineFAQs)
            {
                var currentMapping = await _connection.QueryAsync<MachineFAQ>("SELECT MachineID, FAQID FROM MachineFAQ WHERE MachineID=? AND FAQID=?", machineFAQ.MachineID, machineFAQ.FAQID);

                if (currentMapping == null || currentMapping.Count() <= 0)
                {
                    //Mapping doesn't exist in the database yet
                    var sqlQuery2 = "INSERT INTO MachineFAQ(MachineID, FAQID) VALUES (?, ?);";
                    await _connection.ExecuteAsync(sqlQuery2, machineFAQ.MachineID, machineFAQ.FAQID);
                }
            }
        }

        /// <summary>
        /// Full sync of machine–learning pairs that keeps user progress. New pairs start with
        /// Completed set to 0, and existing pairs get only StepNumber and SortName from the
        /// package. Stored pairs missing from the package are deleted. The snapshot read at the
        /// start is used only for the deletion step.
        /// </summary>
        private async Task SaveMachineLearningTable()
        {
            var machineLearnings = await _initialDatabaseConnection.Table<MachineLearning>().ToListAsync();
            var currentMachineLearnings = await _connection.Table<MachineLearning>().ToListAsync();

            foreach (var machineLearning in machineLearnings)
            {
                var currentMapping = await _connection.QueryAsync<MachineLearning>("SELECT MachineID, LearningID, Completed, StepNumber, SortName FROM MachineLearning WHERE MachineID=? AND LearningID=?", machineLearning.MachineID, machineLearning.LearningID);

                if (currentMapping == null || currentMapping.Count() <= 0)
                {
                    //Mapping doesn't exist in the database yet
                    var sqlQuery2 = "INSERT INTO MachineLearning(MachineID, LearningID, Completed, StepNumber, SortName) VALUES (?, ?,0,?,?);";
                    // Completed is written as the literal 0 rather than the packaged value, so
                    // every newly linked learning starts unfinished.
                    await _connection.ExecuteAsync(sqlQuery2, machineLearning.MachineID, machineLearning.LearningID, machineLearning.StepNumber, machineLearning.SortName);
                }
                else
                {
                    //If the row already exists then update the sort order
                    var sqlQuery2 = "UPDATE [MachineLearning] SET [StepNumber] = ?, SortName=? WHERE MachineID=? AND LearningID=?;";
                    // Completed is left out of the SET list, so progress the user has made
                    // survives a content update while the ordering follows the package.
                    await _connection.ExecuteAsync(sqlQuery2, machineLearning.StepNumber, machineLearning.SortName, machineLearning.MachineID, machineLearning.LearningID);
                }
            }
            // Example: the package holds (M1,L1) and (M1,L2) and the snapshot holds (M1,L1) and
            // (M2,L1). Only (M2,L1) is deleted. (M1,L2) was inserted above, but it was never in
            // the snapshot, so it cannot be selected for deletion.
            var keysInMachineLearnings = new HashSet<(string, string)>(machineLearnings.Select(m => (m.MachineID, m.LearningID)));
            var machineLearningsToRemove = currentMachineLearnings
                .Where(m => !keysInMachineLearnings.Contains((m.MachineID, m.LearningID)))
                .ToList();

            foreach (var machineLearning in machineLearningsToRemove)
            {
                //Remove extra ones that are in the db that aren't in the initial data
                var sqlQuery2 = "DELETE FROM [MachineLearning] WHERE MachineID=? AND LearningID=?;";
                await _connection.ExecuteAsync(sqlQuery2, machineLearning.MachineID, machineLearning.LearningID);
            }
        }

        /// <summary>
        /// Insert-only sync of machine–part list pairs; no update or deletion step.
        /// </summary>
        private async Task SaveMachinePartListTable()
        {
            var machinePartLists = await _initialDatabaseConnection.Table<MachinePartList>().ToListAsync();

            foreach (var machinePartList in machinePartLists)
            {
                var currentMapping = await _connection.QueryAsync<MachinePartList>("SELECT MachineID, PartListID FROM MachinePartList WHERE MachineID=? AND PartListID=?", machinePartList.MachineID, machinePartList.PartListID);

                if (currentMapping == null || currentMapping.Count() <= 0)
                {
                    //Mapping doesn't exist in the database yet
                    var sqlQuery2 = "INSERT INTO MachinePartList(MachineID, PartListID) VALUES (?, ?);";
                    await _connection.ExecuteAsync(sqlQuery2, machinePartList.MachineID, machinePartList.PartListID);
                }
            }
        }

        /// <summary>
        /// Full sync of machine–stitch pairs. A single snapshot serves both the existence check and
        /// the deletion step. The pairs have no other columns to refresh, so existing rows are left
        /// untouched.
        /// </summary>
        private async Task SaveMachineStitchTable()
        {
            var machineStitches  = await _initialDatabaseConnection.Table<MachineStitch>().ToListAsync();
            var currentMachineStitches = await _connection.Table<MachineStitch>().ToListAsync();

            foreach (var machineStitch in machineStitches)
            {
                // The snapshot is not refreshed after inserts, so a pair listed twice in the
                // package reaches the INSERT both times; what the table then does depends on its
                // constraints.
                var currentMapping = currentMachineStitches.Where((m)=>m.MachineID == machineStitch.MachineID && m.StitchID == machineStitch.StitchID).ToList();

                if (currentMapping == null || currentMapping.Count() <= 0)
                {
                    //Mapping doesn't exist in the database yet
                    var sqlQuery2 = "INSERT INTO MachineStitch(MachineID, StitchID) VALUES (?, ?);";
                    await _connection.ExecuteAsync(sqlQuery2, machineStitch.MachineID, machineStitch.StitchID);
                }
            }
            // A stored pair is deleted when the package lacks exactly that MachineID and StitchID
            // combination; matching only one of the two IDs keeps nothing.
            var keysInMachineStitches = new HashSet<(string, string)>(machineStitches.Select(m => (m.MachineID, m.StitchID)));
            var machineStitchsToRemove = currentMachineStitches
                .Where(m => !keysInMachineStitches.Contains((m.MachineID, m.StitchID)))
                .ToList();

            foreach (var machineStitch in machineStitchsToRemove)
            {
                //Remove extra ones that are in the db that aren't in the initial data
                var sqlQuery2 = "DELETE FROM [MachineStitch] WHERE MachineID=? AND StitchID=?;";
                await _connection.ExecuteAsync(sqlQuery2, machineStitch.MachineID, machineStitch.StitchID);
            }
        }

        /// <summary>
        /// Insert-only sync of machine–technique pairs, checked against the live table per pair.
        /// </summary>
        private async Task SaveMachineTechniqueTable()
        {
            var machineTechniques = await _initialDatabaseConnection.Table<MachineTechnique>().ToListAsync();

            foreach (var machineTechnique in machineTechniques)
            {
                var currentMapping = await _connection.QueryAsync<MachineTechnique>("SELECT MachineID, TechniqueID FROM MachineTechnique WHERE MachineID=? AND TechniqueID=?", machineTechnique.MachineID, machineTechnique.TechniqueID);

                if (currentMapping == null || currentMapping.Count() <= 0)
                {
                    //Mapping doesn't exist in the database yet
                    var sqlQuery2 = "INSERT INTO MachineTechnique(MachineID, TechniqueID) VALUES (?, ?);";
                    await _connection.ExecuteAsync(sqlQuery2, machineTechnique.MachineID, machineTechnique.TechniqueID);
                }
            }
        }

        /// <summary>
        /// Full sync of machine–advanced technique pairs: existence is checked with a live query
        /// per pair, while deletion uses the snapshot taken before any insert.
        /// </summary>
        private async Task SaveMachineAdvancedTechniqueTable()
        {
            var machineAdvancedTechniques = await _initialDatabaseConnection.Table<MachineAdvancedTechnique>().ToListAsync();
            var currentMachineAdvancedTechniques = await _connection.Table<MachineAdvancedTechnique>().ToListAsync();

            foreach (var machineAdvancedTechnique in machineAdvancedTechniques)
            {
                var currentMapping = await _connection.QueryAsync<MachineAdvancedTechnique>("SELECT MachineID, AdvancedTechniqueID FROM MachineAdvancedTechnique WHERE MachineID=? AND AdvancedTechniqueID=?", machineAdvancedTechnique.MachineID, machineAdvancedTechnique.AdvancedTechniqueID);

                if (currentMapping == null || currentMapping.Count() <= 0)
                {
                    //Mapping doesn't exist in the database yet
                    var sqlQuery2 = "INSERT INTO MachineAdvancedTechnique(MachineID, AdvancedTechniqueID) VALUES (?, ?);";
                    await _connection.ExecuteAsync(sqlQuery2, machineAdvancedTechnique.MachineID, machineAdvancedTechnique.AdvancedTechniqueID);
                }
            }
            var keysInMachineAdvancedTechniques = new HashSet<(string, string)>(machineAdvancedTechniques.Select(m => (m.MachineID, m.AdvancedTechniqueID)));
            var machineAdvancedTechniqueToRemove = currentMachineAdvancedTechniques
                .Where(m => !keysInMachineAdvancedTechniques.Contains((m.MachineID, m.AdvancedTechniqueID)))
                .ToList();

            foreach (var machineAdvancedTechnique in machineAdvancedTechniqueToRemove)
            {
                //Remove extra ones that are in the db that aren't in the initial data
                var sqlQuery2 = "DELETE FROM [MachineAdvancedTechnique] WHERE MachineID=? AND AdvancedTechniqueID=?;";
                await _connection.ExecuteAsync(sqlQuery2, machineAdvancedTechnique.MachineID, machineAdvancedTechnique.AdvancedTechniqueID);
            }
        }

        /// <summary>
        /// Full sync of machine–advanced feature pairs, following the same steps as
        /// SaveMachineAdvancedTechniqueTable.
        /// </summary>
        private async Task SaveMachineAdvancedFeatureTable()
        {
            var machineAdvancedFeatures = await _initialDatabaseConnection.Table<MachineAdvancedFeature>().ToListAsync();
            var currentMachineAdvancedFeatures = await _connection.Table<MachineAdvancedFeature>().ToListAsync();

            foreach (var machineAdvancedFeature in machineAdvancedFeatures)
            {
                var currentMapping = await _connection.QueryAsync<MachineAdvancedFeature>("SELECT MachineID, AdvancedFeatureID FROM MachineAdvancedFeature WHERE MachineID=? AND AdvancedFeatureID=?", machineAdvancedFeature.MachineID, machineAdvancedFeature.AdvancedFeatureID);

                if (currentMapping == null || currentMapping.Count() <= 0)
                {
                    //Mapping doesn't exist in the database yet
                    var sqlQuery2 = "INSERT INTO MachineAdvancedFeature(MachineID, AdvancedFeatureID) VALUES (?, ?);";
                    await _connection.ExecuteAsync(sqlQuery2, machineAdvancedFeature.MachineID, machineAdvancedFeature.AdvancedFeatureID);
                }
            }
            var keysInMachineAdvancedFeatures = new HashSet<(string, string)>(machineAdvancedFeatures.Select(m => (m.MachineID, m.AdvancedFeatureID)));
            var machineAdvancedFeatureToRemove = currentMachineAdvancedFeatures
                .Where(m => !keysInMachineAdvancedFeatures.Contains((m.MachineID, m.AdvancedFeatureID)))
                .ToList();

            foreach (var machineAdvancedFeature in machineAdvancedFeatureToRemove)
            {
                //Remove extra ones that are in the db that aren't in the initial data
                var sqlQuery2 = "DELETE FROM [MachineAdvancedFeature] WHERE MachineID=? AND AdvancedFeatureID=?;";
                await _connection.ExecuteAsync(sqlQuery2, machineAdvancedFeature.MachineID, machineAdvancedFeature.AdvancedFeatureID);
            }
        }

        /// <summary>
        /// Full sync keyed on TechniqueID, FabricID and LanguageCode together, so one technique and
        /// fabric pair can hold one row per language. Existing rows are updated column by column
        /// with SQL, and new rows are inserted in one batch through the technique repository.
        /// Stored rows whose key is absent from the package are deleted.
        /// </summary>
        private async Task SaveTechniqueDetailsTable()
        {
            var techniqueDetails = await _initialDatabaseConnection.Table<TechniqueDetails>().ToListAsync();

            // Fetch all existing rows from the database
            var existingRows = await _connection.QueryAsync<TechniqueDetails>("SELECT TechniqueID, FabricID, Steps, AccessorySetting, Video, Thumbnail, ImageList, LanguageCode FROM TechniqueDetails");
            // ToDictionary throws when two stored rows share all three key parts; the exception
            // ends the whole upgrade run through the catch in UpgradeTablesIfNecessary, leaving
            // this table's version unchanged.
            var existingRowsMap = existingRows.ToDictionary(r => (r.TechniqueID, r.FabricID, r.LanguageCode));

            var insertList = new List<TechniqueDetails>();

            foreach (var technique in techniqueDetails)
            {
                // Example: stored (T1,F1,en) with packaged (T1,F1,en) and (T1,F1,de) updates the
                // en row and queues the de row for insertion.
                if (existingRowsMap.ContainsKey((technique.TechniqueID, technique.FabricID, technique.LanguageCode)))
                {
                    // Update existing row
                    var sqlQuery = "UPDATE TechniqueDetails SET Steps = ?, AccessorySetting = ?, Video = ?, Thumbnail = ?, ImageList = ? WHERE TechniqueID = ? AND FabricID = ? AND LanguageCode = ?";
                    // The key columns appear only in WHERE; Steps, AccessorySetting, Video,
                    // Thumbnail and ImageList take the packaged values.
                    await _connection.ExecuteAsync(sqlQuery, technique.Steps, technique.AccessorySetting, technique.Video, technique.Thumbnail, technique.ImageList, technique.TechniqueID, technique.FabricID, technique.LanguageCode);
                }
                else
                {
                    // Add new row
                    insertList.Add(technique);
                }
            }

            // Inserts go through the repository in one call instead of one call per row, and the
            // call is skipped when nothing is new.
            if (insertList.Any())
            {
                await _techniqueRepo.AddTechniqueDetails(insertList);
            }
            // existingRows was read before the inserts, so rows just added cannot appear in the
            // deletion list.
            var keysInTechniqueDetails = new HashSet<(string, string, string)>(techniqueDetails.Select(m => (m.TechniqueID, m.FabricID, m.LanguageCode)));
            var techniqueDetailsToRemove = existingRows
                .Where(m => !keysInTechniqueDetails.Contains((m.TechniqueID, m.FabricID, m.LanguageCode)))
                .ToList();

            foreach (var techniqueDetail in techniqueDetailsToRemove)
            {
                //Remove extra ones that are in the db that aren't in the initial data
                var sqlQuery2 = "DELETE FROM [TechniqueDetails] WHERE TechniqueID=? AND FabricID=? AND LanguageCode=?;";
                await _connection.ExecuteAsync(sqlQuery2, techniqueDetail.TechniqueID, techniqueDetail.FabricID, techniqueDetail.LanguageCode);
            }
        }

        /// <summary>
        /// Localisation sync keyed on AccessoryID and LanguageCode. Rows that exist get Name and
        /// Desc through SQL, new rows are bulk inserted, and stored rows whose key the package
        /// lacks are deleted. Each other localisation method below follows the same steps and
        /// differs only in the key and the columns it updates.
        /// </summary>
        private async Task SaveAccessoryLocalisationTable()
        {
            var accessoryLocalisations = await _initialDatabaseConnection.Table<AccessoryLocalisation>().ToListAsync();
            var currentAccessoryLocalisations = await _connection.Table<AccessoryLocalisation>().ToListAsync();

            // Fetch all existing rows from the database
            var existingRowsMap = currentAccessoryLocalisations.ToDictionary(r => (r.AccessoryID, r.LanguageCode));

            var insertList = new List<AccessoryLocalisation>();
            foreach (var accessory in accessoryLocalisations)
            {
                if (existingRowsMap.ContainsKey((accessory.AccessoryID, accessory.LanguageCode)))
                {
                    //Have to do the weird manual query becaues the insert or Replace can't handle the new models
                    var sqlQuery2 = "UPDATE [AccessoryLocalisation] SET [Name] = ?, Desc= ? WHERE AccessoryID=? AND LanguageCode=?;";
                    // The Desc column receives the model's Description value.
                    await _connection.ExecuteAsync(sqlQuery2, accessory.Name, accessory.Description, accessory.AccessoryID, accessory.LanguageCode);
                }
                else
                {
                    //This will make a version of the localised data so we can bulk insert this later
                    insertList.Add(accessory);
                }
            }
            if (insertList.Any())
            {
                // The OR REPLACE clause goes to sqlite-net as the extra text of each INSERT, and
                // the batch runs in one transaction by default; a row that clashes on a unique key
                // replaces the stored one rather than failing the batch.
                await _connection.InsertAllAsync(insertList, "OR REPLACE");
            }
            // Built from the packaged rows, so every row just inserted or updated is in the set
            // and only stored keys the package lacks are deleted.
            var keysInAccessoryLocalisations = new HashSet<(string, string)>(accessoryLocalisations.Select(m => (m.AccessoryID, m.LanguageCode)));
            var accessoryLocalisationToRemove = currentAccessoryLocalisations
                .Where(m => !keysInAccessoryLocalisations.Contains((m.AccessoryID, m.LanguageCode)))
                .ToList();

            foreach (var accessoryLocalisation in accessoryLocalisationToRemove)
            {
                //Remove extra ones that are in the db that aren't in the initial data
                var sqlQuery2 = "DELETE FROM [AccessoryLocalisation] WHERE AccessoryID=? AND LanguageCode=?;";
                await _connection.ExecuteAsync(sqlQuery2, accessoryLocalisation.AccessoryID, accessoryLocalisation.LanguageCode);
            }
        }

        /// <summary>
        /// Localisation sync keyed on AdvancedFeatureID and LanguageCode; existing rows get Name,
        /// Steps and Category from the package.
        /// </summary>
        private async Task SaveAdvancedFeatureLocalisationTable()
        {
            var AdvancedFeatureLocalisations = await _initialDatabaseConnection.Table<AdvancedFeatureLocalisation>().ToListAsync();
            var currentAdvancedFeatureLocalisations = await _connection.Table<AdvancedFeatureLocalisation>().ToListAsync();

            // Fetch all existing rows from the database
            var existingRowsMap = currentAdvancedFeatureLocalisations.ToDictionary(r => (r.AdvancedFeatureID, r.LanguageCode));

            var insertList = new List<AdvancedFeatureLocalisation>();
            foreach (var advancedFeature in AdvancedFeatureLocalisations)
            {
                if (existingRowsMap.ContainsKey((advancedFeature.AdvancedFeatureID, advancedFeature.LanguageCode)))
                {
                    //Have to do the weird manual query becaues the insert or Replace can't handle the new models
                    var sqlQuery2 = "UPDATE [AdvancedFeatureLocalisation] SET [Name] = ?, Steps=?, Category=? WHERE AdvancedFeatureID=? AND LanguageCode=?;";
                    await _connection.ExecuteAsync(sqlQuery2, advancedFeature.Name, advancedFeature.Steps, advancedFeature.Category, advancedFeature.AdvancedFeatureID, advancedFeature.LanguageCode);
                }
                else
                {
                    //This will make a version of the localised data so we can bulk insert this later
                    insertList.Add(advancedFeature);
                }
            }

            if (insertList.Any())
            {
                await _connection.InsertAllAsync(insertList, "OR REPLACE");
            }
            var keysInAdvancedFeatureLocalisations = new HashSet<(string, string)>(AdvancedFeatureLocalisations.Select(m => (m.AdvancedFeatureID, m.LanguageCode)));
            var advancedFeatureLocalisationToRemove = currentAdvancedFeatureLocalisations
                .Where(m => !keysInAdvancedFeatureLocalisations.Contains((m.AdvancedFeatureID, m.LanguageCode)))
                .ToList();

            foreach (var AdvancedFeatureLocalisation in advancedFeatureLocalisationToRemove)
            {
                //Remove extra ones that are in the db that aren't in the initial data
                var sqlQuery2 = "DELETE FROM [AdvancedFeatureLocalisation] WHERE AdvancedFeatureID=? AND LanguageCode=?;";
                await _connection.ExecuteAsync(sqlQuery2, AdvancedFeatureLocalisation.AdvancedFeatureID, AdvancedFeatureLocalisation.LanguageCode);
            }
        }

        /// <summary>
        /// Localisation sync keyed on AdvancedTechniqueID and LanguageCode; existing rows get Name,
        /// Desc, Steps and Category, with Desc taking the Description value.
        /// </summary>
        private async Task SaveAdvancedTechniqueLocalisationTable()
        {
            var advancedTechniqueLocalisations = await _initialDatabaseConnection.Table<AdvancedTechniqueLocalisation>().ToListAsync();
            var currentAdvancedTechniqueLocalisations = await _connection.Table<AdvancedTechniqueLocalisation>().ToListAsync();

            // Fetch all existing rows from the database
            var existingRowsMap = currentAdvancedTechniqueLocalisations.ToDictionary(r => (r.AdvancedTechniqueID, r.LanguageCode));

            var insertList = new List<AdvancedTechniqueLocalisation>();
            foreach (var advancedTechnique in advancedTechniqueLocalisations)
            {
                if (existingRowsMap.ContainsKey((advancedTechnique.AdvancedTechniqueID, advancedTechnique.LanguageCode)))
                {

                    //Have to do the weird manual query becaues the insert or Replace can't handle the new models
                    var sqlQuery2 = "UPDATE [AdvancedTechniqueLocalisation] SET [Name] = ?, Desc = ?, Steps=?, Category=? WHERE AdvancedTechniqueID=? AND LanguageCode=?;";
                    await _connection.ExecuteAsync(sqlQuery2, advancedTechnique.Name, advancedTechnique.Description, advancedTechnique.Steps, advancedTechnique.Category, advancedTechnique.AdvancedTechniqueID, advancedTechnique.LanguageCode);
                }
                else
                {
                    //This will make a version of the localised data so we can bulk insert this later
                    insertList.Add(advancedTechnique);
                }
            }

            if (insertList.Any())
            {
                await _connection.InsertAllAsync(insertList, "OR REPLACE");
            }
            var keysInAdvancedTechniqueLocalisations = new HashSet<(string, string)>(advancedTechniqueLocalisations.Select(m => (m.AdvancedTechniqueID, m.LanguageCode)));
            var advancedTechniqueLocalisationToRemove = currentAdvancedTechniqueLocalisations
                .Where(m => !keysInAdvancedTechniqueLocalisations.Contains((m.AdvancedTechniqueID, m.LanguageCode)))
                .ToList();

            foreach (var advancedTechniqueLocalisation in advancedTechniqueLocalisationToRemove)
            {
                //Remove extra ones that are in the db that aren't in the initial data
                var sqlQuery2 = "DELETE FROM [AdvancedTechniqueLocalisation] WHERE AdvancedTechniqueID=? AND LanguageCode=?;";
                await _connection.ExecuteAsync(sqlQuery2, advancedTechniqueLocalisation.AdvancedTechniqueID, advancedTechniqueLocalisation.LanguageCode);
            }
        }

        /// <summary>
        /// Localisation sync keyed on FabricID and LanguageCode; existing rows get Name and Desc,
        /// filled from Description.
        /// </summary>
        private async Task SaveFabricLocalisationTable()
        {
            var fabricLocalisations = await _initialDatabaseConnection.Table<FabricLocalisation>().ToListAsync();
            var currentFabricLocalisations = await _connection.Table<FabricLocalisation>().ToListAsync();

            // Fetch all existing rows from the database
            var existingRowsMap = currentFabricLocalisations.ToDictionary(r => (r.FabricID, r.LanguageCode));

            var insertList = new List<FabricLocalisation>();
            foreach (var fabric in fabricLocalisations)
            {
                if (existingRowsMap.ContainsKey((fabric.FabricID, fabric.LanguageCode)))
                {
                    //Have to do the weird manual query becaues the insert or Replace can't handle the new models
                    var sqlQuery2 = "UPDATE [FabricLocalisation] SET [Name] = ?, Desc=? WHERE FabricID=? AND LanguageCode=?;";
                    await _connection.ExecuteAsync(sqlQuery2, fabric.Name, fabric.Description, fabric.FabricID, fabric.LanguageCode);
                }
                else
                {
                    //This will make a version of the localised data so we can bulk insert this later
                    insertList.Add(fabric);
                }
            }

            if (insertList.Any())
            {
                await _connection.InsertAllAsync(insertList, "OR REPLACE");
            }
           var keysInFabricLocalisations = new HashSet<(string, string)>(fabricLocalisations.Select(m => (m.FabricID, m.LanguageCode)));
            var fabricLocalisationToRemove = currentFabricLocalisations
                .Where(m => !keysInFabricLocalisations.Contains((m.FabricID, m.LanguageCode)))
                .ToList();

            foreach (var fabricLocalisation in fabricLocalisationToRemove)
            {
                //Remove extra ones that are in the db that aren't in the initial data
                var sqlQuery2 = "DELETE FROM [FabricLocalisation] WHERE FabricID=? AND LanguageCode=?;";
                await _connection.ExecuteAsync(sqlQuery2, fabricLocalisation.FabricID, fabricLocalisation.LanguageCode);
            } 
        }

        /// <summary>
        /// Localisation sync keyed on FAQID and LanguageCode; existing rows get Name, Steps and
        /// Keywords.
        /// </summary>
        private async Task SaveFAQLocalisationTable()
        {
            var FAQLocalisations = await _initialDatabaseConnection.Table<FAQLocalisation>().ToListAsync();
            var currentFAQLocalisations = await _connection.Table<FAQLocalisation>().ToListAsync();

            // Fetch all existing rows from the database
            var existingRowsMap = currentFAQLocalisations.ToDictionary(r => (r.FAQID, r.LanguageCode));

            var insertList = new List<FAQLocalisation>();
            foreach (var faq in FAQLocalisations)
            {
                if (existingRowsMap.ContainsKey((faq.FAQID, faq.LanguageCode)))
                {

                    //Have to do the weird manual query becaues the insert or Replace can't handle the new models
                    var sqlQuery2 = "UPDATE [FAQLocalisation] SET [Name] = ?, Steps=?, Keywords=? WHERE FAQID=? AND LanguageCode=?;";
                    await _connection.ExecuteAsync(sqlQuery2, faq.Name, faq.Steps, faq.Keywords, faq.FAQID, faq.LanguageCode);
                }
                else
                {
                    //This will make a version of the localised data so we can bulk insert this later
                    insertList.Add(faq);
                }
            }

            if (insertList.Any())
            {
                await _connection.InsertAllAsync(insertList, "OR REPLACE");
            }
            var keysInFAQLocalisations = new HashSet<(string, string)>(FAQLocalisations.Select(m => (m.FAQID, m.LanguageCode)));
            var FAQLocalisationToRemove = currentFAQLocalisations
                .Where(m => !keysInFAQLocalisations.Contains((m.FAQID, m.LanguageCode)))
                .ToList();

            foreach (var FAQLocalisation in FAQLocalisationToRemove)
            {
                //Remove extra ones that are in the db that aren't in the initial data
                var sqlQuery2 = "DELETE FROM [FAQLocalisation] WHERE FAQID=? AND LanguageCode=?;";
                await _connection.ExecuteAsync(sqlQuery2, FAQLocalisation.FAQID, FAQLocalisation.LanguageCode);
            } 
        }

        /// <summary>
        /// Localisation sync keyed on LearningID and LanguageCode; existing rows get Name, Steps
        /// and Category.
        /// </summary>
        private async Task SaveLearningLocalisationTable()
        {
            var learningLocalisations = await _initialDatabaseConnection.Table<LearningLocalisation>().ToListAsync();
            var currentLearningLocalisations = await _connection.Table<LearningLocalisation>().ToListAsync();

            // Fetch all existing rows from the database
            var existingRowsMap = currentLearningLocalisations.ToDictionary(r => (r.LearningID, r.LanguageCode));

            var insertList = new List<LearningLocalisation>();
            foreach (var learning in learningLocalisations)
            {
                if (existingRowsMap.ContainsKey((learning.LearningID, learning.LanguageCode)))
                {
                    //Have to do the weird manual query becaues the insert or Replace can't handle the new models
                    var sqlQuery2 = "UPDATE [LearningLocalisation] SET [Name] = ?, Steps=?, Category=? WHERE LearningID=? AND LanguageCode=?;";
                    await _connection.ExecuteAsync(sqlQuery2, learning.Name, learning.Steps, learning.Category, learning.LearningID, learning.LanguageCode);
                }
                else
                {
                    //This will make a version of the localised data so we can bulk insert this later
                    insertList.Add(learning);
                }
            }

            if (insertList.Any())
            {
                await _connection.InsertAllAsync(insertList, "OR REPLACE");
            }
            var keysInLearningLocalisations = new HashSet<(string, string)>(learningLocalisations.Select(m => (m.LearningID, m.LanguageCode)));
            var learningLocalisationToRemove = currentLearningLocalisations
                .Where(m => !keysInLearningLocalisations.Contains((m.LearningID, m.LanguageCode)))
                .ToList();

            foreach (var learningLocalisation in learningLocalisationToRemove)
            {
                //Remove extra ones that are in the db that aren't in the initial data
                var sqlQuery2 = "DELETE FROM [LearningLocalisation] WHERE LearningID=? AND LanguageCode=?;";
                await _connection.ExecuteAsync(sqlQuery2, learningLocalisation.LearningID, learningLocalisation.LanguageCode);
            } 
        }

        /// <summary>
        /// Localisation sync keyed on PartListID and LanguageCode. Existing rows get only Steps, so
        /// their other columns keep the stored values, while new rows are inserted whole.
        /// </summary>
        private async Task SavePartListLocalisationTable()
        {
            var partListLocalisations = await _initialDatabaseConnection.Table<PartListLocalisation>().ToListAsync();
            var currentPartListLocalisations = await _connection.Table<PartListLocalisation>().ToListAsync();

            // Fetch all existing rows from the database
            var existingRowsMap = currentPartListLocalisations.ToDictionary(r => (r.PartListID, r.LanguageCode));

            var insertList = new List<PartListLocalisation>();
            foreach (var partList in partListLocalisations)
            {
                if (existingRowsMap.ContainsKey((partList.PartListID, partList.LanguageCode)))
                {
                    //Have to do the weird manual query becaues the insert or Replace can't handle the new models
                    var sqlQuery2 = "UPDATE [PartListLocalisation] SET Steps=? WHERE PartListID=? AND LanguageCode=?;";
                    await _connection.ExecuteAsync(sqlQuery2, partList.Steps, partList.PartListID, partList.LanguageCode);
                }
                else
                {
                    //This will make a version of the localised data so we can bulk insert this later
                    insertList.Add(partList);
                }
            }

            if (insertList.Any())
            {
                await _connection.InsertAllAsync(insertList, "OR REPLACE");
            }
            var keysInPartListLocalisations = new HashSet<(string, string)>(partListLocalisations.Select(m => (m.PartListID, m.LanguageCode)));
            var partListLocalisationToRemove = currentPartListLocalisations
                .Where(m => !keysInPartListLocalisations.Contains((m.PartListID, m.LanguageCode)))
                .ToList();

            foreach (var partListLocalisation in partListLocalisationToRemove)
            {
                //Remove extra ones that are in the db that aren't in the initial data
                var sqlQuery2 = "DELETE FROM [PartListLocalisation] WHERE PartListID=? AND LanguageCode=?;";
                await _connection.ExecuteAsync(sqlQuery2, partListLocalisation.PartListID, partListLocalisation.LanguageCode);
            } 
        }

        /// <summary>
        /// Localisation sync keyed on StitchID and LanguageCode; existing rows get Name and Desc,
        /// filled from Description.
        /// </summary>
        private async Task SaveStitchLocalisationTable()
        {
            var stitchLocalisations = await _initialDatabaseConnection.Table<StitchLocalisation>().ToListAsync();
            var currentStitchLocalisations = await _connection.Table<StitchLocalisation>().ToListAsync();

            // Fetch all existing rows from the database
            var existingRowsMap = currentStitchLocalisations.ToDictionary(r => (r.StitchID, r.LanguageCode));

            var insertList = new List<StitchLocalisation>();
            foreach (var stitch in stitchLocalisations)
            {
                if (existingRowsMap.ContainsKey((stitch.StitchID, stitch.LanguageCode)))
                {
                    //Have to do the weird manual query becaues the insert or Replace can't handle the new models
                    var sqlQuery2 = "UPDATE [StitchLocalisation] SET [Name] = ?, Desc=? WHERE StitchID=? AND LanguageCode=?;";
                    await _connection.ExecuteAsync(sqlQuery2, stitch.Name, stitch.Description, stitch.StitchID, stitch.LanguageCode);
                }
                else
                {
                    //This will make a version of the localised data so we can bulk insert this later
                    insertList.Add(stitch);
                }
            }

            if (insertList.Any())
            {
                await _connection.InsertAllAsync(insertList, "OR REPLACE");
            }
            var keysInStitchLocalisations = new HashSet<(string, string)>(stitchLocalisations.Select(m => (m.StitchID, m.LanguageCode)));
            var stitchLocalisationToRemove = currentStitchLocalisations
                .Where(m => !keysInStitchLocalisations.Contains((m.StitchID, m.LanguageCode)))
                .ToList();

            foreach (var stitchLocalisation in stitchLocalisationToRemove)
            {
                //Remove extra ones that are in the db that aren't in the initial data
                var sqlQuery2 = "DELETE FROM [StitchLocalisation] WHERE StitchID=? AND LanguageCode=?;";
                await _connection.ExecuteAsync(sqlQuery2, stitchLocalisation.StitchID, stitchLocalisation.LanguageCode);
            } 
        }

        /// <summary>
        /// Localisation sync keyed on TechniqueID and LanguageCode; existing rows get Name and
        /// Desc, filled from Description.
        /// </summary>
        private async Task SaveTechniqueLocalisationTable()
        {
            var techniqueLocalisations = await _initialDatabaseConnection.Table<TechniqueLocalisation>().ToListAsync();
            var currentTechniqueLocalisations = await _connection.Table<TechniqueLocalisation>().ToListAsync();

            // Fetch all existing rows from the database
            var existingRowsMap = currentTechniqueLocalisations.ToDictionary(r => (r.TechniqueID, r.LanguageCode));

            var insertList = new List<TechniqueLocalisation>();
            foreach (var technique in techniqueLocalisations)
            {
                if (existingRowsMap.ContainsKey((technique.TechniqueID, technique.LanguageCode)))
                {
                    //Have to do the weird manual query becaues the insert or Replace can't handle the new models
                    var sqlQuery2 = "UPDATE [TechniqueLocalisation] SET [Name] = ?, Desc=? WHERE TechniqueID=? AND LanguageCode=?;";
                    await _connection.ExecuteAsync(sqlQuery2, technique.Name, technique.Description, technique.TechniqueID, technique.LanguageCode);
                }
                else
                {
                    //This will make a version of the localised data so we can bulk insert this later
                    insertList.Add(technique);
                }
            }

            if (insertList.Any())
            {
                await _connection.InsertAllAsync(insertList, "OR REPLACE");
            }
            var keysInTechniqueLocalisations = new HashSet<(string, string)>(techniqueLocalisations.Select(m => (m.TechniqueID, m.LanguageCode)));
            var techniqueLocalisationToRemove = currentTechniqueLocalisations
                .Where(m => !keysInTechniqueLocalisations.Contains((m.TechniqueID, m.LanguageCode)))
                .ToList();

            foreach (var techniqueLocalisation in techniqueLocalisationToRemove)
            {
                //Remove extra ones that are in the db that aren't in the initial data
                var sqlQuery2 = "DELETE FROM [TechniqueLocalisation] WHERE TechniqueID=? AND LanguageCode=?;";
                await _connection.ExecuteAsync(sqlQuery2, techniqueLocalisation.TechniqueID, techniqueLocalisation.LanguageCode);
            }   
        }

        /// <summary>
        /// Writes the packaged database asset to app data as an ordinary file so
        /// _initialDatabaseConnection can read it. File.Create truncates any existing copy, so each
        /// run starts from the current package contents. Both streams close when the using blocks
        /// end.
        /// </summary>
        private async Task CopyDatabase()
        {
            // Path for the new database file
            string dbPath = Path.Combine(FileSystem.AppDataDirectory, _initialDatabaseName);

            // Load the prebuilt database from the Resources folder
            using (Stream prebuiltDb = await FileSystem.OpenAppPackageFileAsync(_initialDatabaseName))
            using (FileStream output = File.Create(dbPath))
            {
                await prebuiltDb.CopyToAsync(output);
            }
        }

        /// <summary>
        /// Removes the copy when present; a missing file is skipped, so a repeated call does
        /// nothing.
        /// </summary>
        private void DeleteDatabase()
        {
            // Path for the new database file
            string dbPath = Path.Combine(FileSystem.AppDataDirectory, _initialDatabaseName);

            // Check if the file exists
            if (File.Exists(dbPath))
            {
                // Delete the file
                File.Delete(dbPath);
            }
        }

        /// <summary>
        /// Tries the download up to 30 times and returns true as soon as one attempt succeeds,
        /// otherwise the result of the last attempt. The catch covers only failures outside
        /// DownloadZipFromS3Async, which already turns its own errors into false.
        /// </summary>
        private async Task<bool> SaveImagesToCache()
        {
            try
            {
                // Worked number: every failed attempt, the last one included, is followed by a
                // 3000 ms wait, so 30 failures spend 30 × 3 s = 90 s waiting, plus the time each
                // request takes.
                int numberOfTimes = 30; //Roughly 2 mins
                // The address goes through ServerAddress.Apply once and is reused unchanged for
                // every attempt.
                string zipUrl = quasaBex.App.Shared.Utility.ServerAddress.Apply("https://images.example/SewingAssistantImages.zip");
                bool result = false;
                for (int i = 0; i < numberOfTimes; i++)
                {
                    // A failed attempt may have already emptied and partly refilled the image
                    // folder; a later success rebuilds the folder from scratch.
                    result = await DownloadZipFromS3Async(zipUrl);
                    if(result)
                    {
                        break;
                    }
                    await Task.Delay(3000);
                }
                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Runs a single attempt with a fresh HttpClient. It sends a GET, and
        /// EnsureSuccessStatusCode throws for a non-success status; the body stream is then
        /// unpacked into the image folder. Any exception from the network or from extraction is
        /// logged and returned as false, so the caller can retry.
        /// </summary>
        private async Task<bool> DownloadZipFromS3Async(string url)
        {
            using var httpClient = new HttpClient();
            try
            {
                var response = await httpClient.GetAsync(url);
                response.EnsureSuccessStatusCode();

                // The response stream is disposed when the method returns, after
                // ExtractZipContentsAsync has finished with it.
                using var zipStream = await response.Content.ReadAsStreamAsync();
                await ExtractZipContentsAsync(zipStream);
                return true;
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Replaces the image folder wholesale. It deletes the folder with everything in it,
        /// recreates it empty and writes each file entry of the archive into it. If extraction
        /// stops partway, the folder keeps only the files written so far.
        /// </summary>
        private async Task ExtractZipContentsAsync(Stream zipStream)
        {
            var imageFolderPath = Constants.SewingAssistantImageFolderPath;
            if (Directory.Exists(imageFolderPath))
            {
                Directory.Delete(imageFolderPath, true);

            }
            Directory.CreateDirectory(imageFolderPath);
            // leaveOpen is true, so disposing the archive does not close zipStream; the caller's
            // using does.
            using var archive = new ZipArchive(zipStream, ZipArchiveMode.Read, true);
            foreach (var entry in archive.Entries)
            {
                // Directory entries in a zip have an empty Name and are skipped.
                if (!string.IsNullOrEmpty(entry.Name))
                {
                    // Only the entry's Name is used, not its full path, so files from every folder
                    // in the archive land side by side. Two entries with the same name end with
                    // the later one, because FileMode.Create truncates an existing file.
                    var outputPath = Path.Combine(imageFolderPath, entry.Name);
                    using var entryStream = entry.Open();
                    using var destinationStream = new FileStream(outputPath, FileMode.Create);
                    await entryStream.CopyToAsync(destinationStream);
                }
            }
        }
        /// <summary>
        /// Runs on every connectivity change while subscribed, with at most one background download
        /// at a time. It downloads only when full internet access is available and the settings
        /// flag is set, then records the image version and clears both flags as
        /// CacheImagesIfNecessary does.
        /// </summary>
        public void Connectivity_ConnectivityChanged(object? sender, Microsoft.Maui.Networking.ConnectivityChangedEventArgs e)
        {
            //Event can be called many times, from many threads, so need to make sure we split it up so we dont accidently do it twice multiple times
            if (Interlocked.CompareExchange(ref _isImageDownloadRunning, 1, 0) != 0)
                return;
            // The work runs on the thread pool so the event returns at once. The task is not
            // awaited, so an exception inside it is not observed here. The ContinueWith resets the
            // guard whether the work succeeded, failed or was skipped.
            Task.Run(async () =>
            {
                // Only the settings flag is tested, not the image folder, so a missing folder with
                // the flag cleared is left for the next CacheImagesIfNecessary call.
                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet && _settingsService.IsImageUpdateNeeded == true)
                {
                    bool result = await SaveImagesToCache();
                    // When all attempts fail, both flags stay set, and a later connectivity change
                    // starts another round of up to 30 attempts.
                    if (result)
                    {
                        // Same version bookkeeping as in CacheImagesIfNecessary: the image row
                        // takes the settings version only after the files are on disk.
                        var tableVersion = await _tableVersionsRepo.GetByTableName(nameof(DatabaseSetup._tables.SewingAssistantImages));
                        if (tableVersion == null)
                        {
                            tableVersion = new TableVersion
                            {
                                TableName = nameof(DatabaseSetup._tables.SewingAssistantImages),
                                VersionNumber = _settingsService.SewingAssistantImagesVersion,
                                FileName = "",
                                LastUpdated = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                            };
                            await _tableVersionsRepo.AddTableVersion(tableVersion);
                        }
                        else
                        {
                            tableVersion.VersionNumber = _settingsService.SewingAssistantImagesVersion;
                            tableVersion.LastUpdated = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                            await _tableVersionsRepo.UpdateTableVersion(tableVersion);
                        }
                        // The flags are cleared from a thread-pool thread, after the version row
                        // has been saved.
                        _settingsService.IsImageUpdateNeeded = false;
                        DataCache.IsImageUpdateNeeded = false;
                    }
                }
            }).ContinueWith(_ => { Interlocked.Exchange(ref _isImageDownloadRunning, 0); });
        }
    }
}
