-- Template database FindAlike_Load.vdb5: the tables and columns the code reads and writes, at
-- DBVersion 3.6. The build turns this text into the file (SQLite, which the VistaDB stand-in opens).
CREATE TABLE Configuration (ID INTEGER PRIMARY KEY, [Name] NVARCHAR(500) NOT NULL, [Value] NVARCHAR(4000), Network BIT NOT NULL DEFAULT 0);
INSERT INTO Configuration ([Name], [Value], Network) VALUES
 ('DBVersion', '3.6', 1), ('txtMaxWordCount', '200', 1), ('cboAutoTagThresh', '0.1', 0), ('AQMax', '10', 0),
 ('IfilterTextExtractorMaxCPU', '10000', 0), ('txtUnpackDataStore', '', 0), ('ClassifierLocation', '', 0), ('MachineName', '', 1),
 ('chkMailExcludeRegex', 'False', 0);

CREATE TABLE LicenseTypes (ID INT PRIMARY KEY, License NVARCHAR(100));
INSERT INTO LicenseTypes VALUES (0, 'Command Line'), (1, 'Desktop'), (2, 'Desktop Demo'), (3, 'Workgroup'), (4, 'Workgroup Pro'),
 (5, 'Workgroup Pro EDRMS'), (6, 'Workgroup EDRMS'), (7, 'Workgroup Master'), (8, 'Cloud');

CREATE TABLE Folders (FolderID INTEGER PRIMARY KEY, FolderName NVARCHAR(4000));
CREATE TABLE Files (ID INTEGER PRIMARY KEY, IndexID INT DEFAULT 0, FolderID INT, [Name] NVARCHAR(500), Ext NVARCHAR(50), Modified DATETIME,
 OLEWordCount INT, Keywords NVARCHAR(4000), Autosummary NVARCHAR(4000), Vector NVARCHAR(4000), VectorWordCount INT, GatherTime DATETIME,
 FullPath NVARCHAR(4000), DateProcessed DATETIME, TextContent NTEXT, KeywordsText NVARCHAR(4000), OutlookEntryID NVARCHAR(500),
 Tags NVARCHAR(4000), RunID INT, Author NVARCHAR(500), LastEditedBy NVARCHAR(500), TextExtractDuration FLOAT);
CREATE VIEW vwFiles AS SELECT Files.ID, Folders.FolderName, Files.Name, Files.Ext, Files.Modified, Files.OLEWordCount, Files.Keywords,
 Files.Autosummary, Files.VectorWordCount, Files.GatherTime, Files.FullPath, Files.DateProcessed, Files.TextContent, Files.KeywordsText,
 Files.OutlookEntryID, Files.Tags, Files.RunID, Files.Author, Files.LastEditedBy
 FROM Files INNER JOIN Folders ON Files.FolderID = Folders.FolderID ORDER BY Files.GatherTime DESC, Files.Modified DESC;

CREATE TABLE Errors (ID INTEGER PRIMARY KEY, FileID INT, RunID INT, UserName NVARCHAR(500), ErrorDate DATETIME, ErrorEvent NVARCHAR(4000),
 ErrorText NVARCHAR(4000), ErrorType NVARCHAR(100), ExceptionMessage NVARCHAR(4000), InnerException NVARCHAR(4000), StackTrace NTEXT,
 IndexID INT, ErrFile NVARCHAR(4000), ErrFolder NVARCHAR(4000), Application NVARCHAR(500));

CREATE TABLE UserLog (ID INTEGER PRIMARY KEY, UserName NVARCHAR(500), ActionDate DATETIME, FileOpened NVARCHAR(4000), TagPath NVARCHAR(4000),
 TagString NVARCHAR(4000), TagAction NVARCHAR(100), Keywords NVARCHAR(4000), Application NVARCHAR(500), FileSize INT);

CREATE TABLE ConceptNames (ID INTEGER PRIMARY KEY, ConceptNamesDisplay NVARCHAR(500), Description NVARCHAR(500), [User] NVARCHAR(500),
 DateAdded DATETIME, FileCount INT DEFAULT 0);
INSERT INTO ConceptNames (ConceptNamesDisplay, Description, [User], FileCount) VALUES
 ('Finance', 'Organisation', 'System', 0), ('HR', 'Organisation', 'System', 0), ('Projects', 'Projects', 'System', 0);
CREATE TABLE TagNames (ID INTEGER PRIMARY KEY, ConceptNamesDisplay NVARCHAR(500), Description NVARCHAR(500), [User] NVARCHAR(500),
 DateAdded DATETIME, FileCount INT DEFAULT 0);

CREATE TABLE Stopwords (Stopword NVARCHAR(255) PRIMARY KEY);
INSERT INTO Stopwords VALUES ('the'), ('and'), ('for'), ('with'), ('that'), ('this'), ('from'), ('are'), ('was'), ('were'), ('have'), ('has'),
 ('not'), ('but'), ('you'), ('your'), ('all'), ('any'), ('can'), ('will'), ('into'), ('its'), ('our'), ('their'), ('there'), ('which');
CREATE TABLE KeywordList (ID INT PRIMARY KEY, Keyword NVARCHAR(500));
CREATE TABLE SearchSynonyms (ID INT, Keyword NVARCHAR(500), Synonym NVARCHAR(500));
CREATE TABLE FileKeywords (IndexID INT, ID INT, Seq INT, Keyword NVARCHAR(500));
CREATE TABLE TextRegex (ID INTEGER PRIMARY KEY, Find NVARCHAR(500), [Replace] NVARCHAR(500), [Use] BIT DEFAULT 1);
CREATE TABLE SourceIndexes (ID INTEGER PRIMARY KEY);
CREATE TABLE LocalShares (ShareName NVARCHAR(500), LocalPath NVARCHAR(500), [Use] BIT);

CREATE TABLE Mail (MailID INTEGER PRIMARY KEY, MailFolder NVARCHAR(500), MailSubject NVARCHAR(500), OutlookEntryID NVARCHAR(500) NOT NULL,
 [Date] DATETIME, BodyText NVARCHAR(8192));
CREATE TABLE MailTags (MailTagID INTEGER PRIMARY KEY, MailID INT NOT NULL, Tag NVARCHAR(500));
