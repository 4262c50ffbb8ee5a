/*
 * Plain data object holding per-run counts of processed, succeeded, failed and skipped items plus
 * error messages.
 */
namespace MelveVo.Plugin.Marketplace.Amazon.Services;

public class AmazonRunResult
{
    public bool IsBusy { get; set; }

    public int Processed { get; set; }

    public int Succeeded { get; set; }

    public int Failed { get; set; }

    public int Skipped { get; set; }

    public IList<string> Errors { get; } = new List<string>();
}
