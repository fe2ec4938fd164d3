/*
 * Where issues are selected from: workspace, project, list, CSV, role or Excel file.
 */
namespace EvraFen.Gemini
{
	public enum FilterMode
	{
		Workspace,
		Project,
		List,
		Csv,
		RoleIssuesFromProject,
		IssuesFromExcelFile
	}
}
