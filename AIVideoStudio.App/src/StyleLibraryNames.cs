// Other names under which the style-library pages use core types.
global using StyleLibraryClient = AIVideoStudio.Core.Services.CloudStyleLibraryClient;
global using StyleAnalysisSubmissionJournal = AIVideoStudio.Core.Services.StyleExtractionJournal;
