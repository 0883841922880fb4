-- The package database DatabaseSetup copies out (SewingAssistentInitialDatabase.db3).
-- Made with: rm -f SewingAssistentInitialDatabase.db3 && sqlite3 SewingAssistentInitialDatabase.db3 < SewingAssistentInitialDatabase.sql
-- Tables and columns are those the models map (sqlite-net names); rows are a small sample for the jobs.
PRAGMA page_size = 512;
CREATE TABLE TableVersion (TableName varchar primary key not null, VersionNumber integer not null, FileName varchar, LastUpdated bigint not null);
CREATE TABLE Machine (ID varchar primary key not null, Name varchar not null, ShortName varchar, Manufacturer varchar, Description varchar not null, Image varchar not null, Selected integer not null, ThumbnailImage varchar, ProductPageURL varchar, LearningCenter varchar, UserGuide varchar, DesignBooklet varchar);
CREATE TABLE Fabric (ID varchar primary key not null, Name varchar not null, Desc varchar not null, Steps varchar, Image varchar not null, SortName integer);
CREATE TABLE FAQ (ID varchar primary key not null, Name varchar not null, Steps varchar not null, Video varchar, Thumbnail varchar, Image varchar, IssueNumbers integer, Keywords varchar);
CREATE TABLE Learning (ID varchar primary key not null, Name varchar not null, Desc varchar, Steps varchar, Video varchar, Thumbnail varchar, Image varchar, HtmlImageList varchar, Category varchar);
CREATE TABLE Stitch (ID varchar primary key not null, Name varchar not null, Desc varchar not null, Image varchar not null, Thumbnail varchar);
CREATE TABLE PartList (ID varchar primary key not null, Steps varchar not null, Image varchar, Type varchar);
CREATE TABLE Technique (ID varchar primary key not null, Name varchar not null, Desc varchar not null, Image varchar not null, FontIconName varchar);
CREATE TABLE Accessory (ID varchar primary key not null, Name varchar not null, Desc varchar not null, Image varchar not null, Thumbnail varchar);
CREATE TABLE AdvancedTechnique (ID varchar primary key not null, Name varchar not null, Desc varchar, Steps varchar, Video varchar, Thumbnail varchar, Image varchar, FontIconName varchar, Category varchar);
CREATE TABLE AdvancedFeature (ID varchar primary key not null, Name varchar not null, Desc varchar, Steps varchar, Video varchar, Thumbnail varchar, Image varchar, Category varchar);
CREATE TABLE TechniqueDetails (TechniqueID varchar, FabricID varchar, LanguageCode varchar, Steps varchar, AccessorySetting varchar, Video varchar, Thumbnail varchar, ImageList varchar);
CREATE TABLE MachineFabric (MachineID varchar, FabricID varchar);
CREATE TABLE MachineFAQ (MachineID varchar, FAQID varchar);
CREATE TABLE MachineLearning (StepNumber integer, MachineID varchar, LearningID varchar, Completed integer, SortName varchar);
CREATE TABLE MachinePartList (MachineID varchar, PartListID varchar);
CREATE TABLE MachineTechnique (MachineID varchar, TechniqueID varchar);
CREATE TABLE MachineStitch (MachineID varchar, StitchID varchar);
CREATE TABLE MachineAccessory (MachineID varchar, AccessoryID varchar);
CREATE TABLE MachineAdvancedTechnique (MachineID varchar, AdvancedTechniqueID varchar);
CREATE TABLE MachineAdvancedFeature (MachineID varchar, AdvancedFeatureID varchar);
CREATE TABLE AccessoryLocalisation (AccessoryID varchar, LanguageCode varchar, Name varchar, Desc varchar);
CREATE TABLE AdvancedFeatureLocalisation (AdvancedFeatureID varchar, LanguageCode varchar, Name varchar, Steps varchar, Category varchar);
CREATE TABLE AdvancedTechniqueLocalisation (AdvancedTechniqueID varchar, LanguageCode varchar, Name varchar, Desc varchar, Steps varchar, Category varchar);
CREATE TABLE FabricLocalisation (FabricID varchar, LanguageCode varchar, Name varchar, Desc varchar);
CREATE TABLE FAQLocalisation (FAQID varchar, LanguageCode varchar, Name varchar, Steps varchar, Keywords varchar);
CREATE TABLE LearningLocalisation (LearningID varchar, LanguageCode varchar, Name varchar, Steps varchar, Category varchar);
CREATE TABLE PartListLocalisation (PartListID varchar, LanguageCode varchar, Steps varchar);
CREATE TABLE StitchLocalisation (StitchID varchar, LanguageCode varchar, Name varchar, Desc varchar);
CREATE TABLE TechniqueLocalisation (TechniqueID varchar, LanguageCode varchar, Name varchar, Desc varchar);

INSERT INTO TableVersion (TableName, VersionNumber, FileName, LastUpdated)
SELECT column1, 1, '', 0 FROM (VALUES ('Machine'), ('Fabric'), ('FAQ'), ('Learning'), ('Stitch'), ('PartList'), ('Technique'), ('Accessory'),
 ('AdvancedTechnique'), ('AdvancedFeature'), ('TechniqueDetails'), ('MachineFabric'), ('MachineFAQ'), ('MachineLearning'), ('MachinePartList'),
 ('MachineTechnique'), ('MachineStitch'), ('MachineAccessory'), ('MachineAdvancedTechnique'), ('MachineAdvancedFeature'), ('AccessoryLocalisation'),
 ('AdvancedFeatureLocalisation'), ('AdvancedTechniqueLocalisation'), ('FabricLocalisation'), ('FAQLocalisation'), ('LearningLocalisation'),
 ('PartListLocalisation'), ('StitchLocalisation'), ('TechniqueLocalisation'), ('SewingAssistantImages'));

INSERT INTO Machine VALUES
 ('68027682', 'Sample Computerized 1', 'SC1', 'Maker A', 'Computerized sewing machine', 'sc1.png', 0, 'sc1_thumb.png', '', '', '[{"FileName":"sc1_manual.pdf","Folder":"","LanguageCode":"en"}]', ''),
 ('68027376', 'Sample Mechanical 2', 'SM2', 'Maker A', 'Mechanical sewing machine', 'sm2.png', 0, 'sm2_thumb.png', '', '', '', ''),
 ('68030001', 'Sample Serger 3', 'SS3', 'Maker B', 'Serger', 'ss3.png', 0, 'ss3_thumb.png', '', '', '', ''),
 ('68026787', 'Sample Project Reader 4', 'PR4', 'Maker A', 'Sewing machine with step-by-step projects', 'pr4.png', 0, 'pr4_thumb.png', '', '', '', '');
INSERT INTO Fabric VALUES ('WovenMedium', 'Woven', 'Cotton and linen', '', 'woven.png', 1), ('StretchLight', 'Knit', 'Jersey and stretch', '', 'knit.png', 2);
INSERT INTO Technique VALUES ('T1', 'Straight seam', 'Join two layers', 'seam.png', 'seam_24'), ('T2', 'Hem', 'Finish an edge', 'hem.png', 'hem_24');
INSERT INTO TechniqueDetails VALUES
 ('T1', 'WovenMedium', 'en', 'Sew 1.5 cm from the edge.', '[{"Type":"Presser foot","Value":"A","Image":"foot_a.png"},{"Type":"Stitch length","Value":"2.5","Image":"length.png"}]', '', '', ''),
 ('T2', 'WovenMedium', 'en', 'Fold twice and sew close to the fold.', '[{"Type":"Presser foot","Value":"D","Image":"foot_d.png"}]', '', '', ''),
 ('T1', 'StretchLight', 'en', 'Use a stretch stitch.', '[{"Type":"Presser foot","Value":"A","Image":"foot_a.png"}]', '', '', '');
INSERT INTO Accessory VALUES ('A1', 'Presser foot A', 'Utility foot', 'foot_a.png', 'foot_a_thumb.png'), ('A2', 'Presser foot D', 'Hem foot', 'foot_d.png', 'foot_d_thumb.png');
INSERT INTO Stitch VALUES ('S1', 'Straight stitch', 'For seams', 'straight.png', 'straight_thumb.png'), ('S2', 'Zigzag', 'For edges', 'zigzag.png', 'zigzag_thumb.png');
INSERT INTO PartList VALUES ('P1', '[{"Name":"Spool pin","Description":"Holds the thread","Image":"spool.png","StepNumber":1,"Type":"Front"},{"Name":"Hand wheel","Description":"Moves the needle","Image":"wheel.png","StepNumber":2,"Type":"Front"}]', 'front.png', 'Front');
INSERT INTO FAQ VALUES ('Q1', 'Thread breaks', '[{"Video":"","Steps":"Rethread the machine."}]', '', 'q1.png', 'q1.png', 1, 'thread,breaking'),
 ('Q2', 'Needle skips stitches', '[{"Video":"","Steps":"Change the needle."}]', '', 'q2.png', 'q2.png', 2, 'needle,skip');
INSERT INTO Learning VALUES ('L1', 'Threading', 'Thread the machine', '[{"Video":"","Steps":"Follow the thread guides."}]', '', 'l1.png', 'l1.png', '', 'Set up Machine'),
 ('L2', 'Bobbin', 'Wind the bobbin', '[{"Video":"","Steps":"Wind and insert the bobbin."}]', '', 'l2.png', 'l2.png', '', 'Set up Machine');
INSERT INTO MachineFabric VALUES ('68027682', 'WovenMedium'), ('68027682', 'StretchLight'), ('68027376', 'WovenMedium'), ('68026787', 'WovenMedium');
INSERT INTO MachineTechnique VALUES ('68027682', 'T1'), ('68027682', 'T2'), ('68027376', 'T1'), ('68026787', 'T1');
INSERT INTO MachineAccessory VALUES ('68027682', 'A1'), ('68027682', 'A2');
INSERT INTO MachineStitch VALUES ('68027682', 'S1'), ('68027682', 'S2');
INSERT INTO MachinePartList VALUES ('68027682', 'P1');
INSERT INTO MachineFAQ VALUES ('68027682', 'Q1'), ('68027682', 'Q2');
INSERT INTO MachineLearning VALUES (1, '68027682', 'L1', 0, '0240.0005.0001'), (2, '68027682', 'L2', 0, '0240.0010.0001');
VACUUM;
