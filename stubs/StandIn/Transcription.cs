// Plain stand-in for the Whisper transcription API, since speech recognition cannot run here: takes the
// multipart file and model and answers a text describing the audio it got (for a WAV, its length in
// seconds). Needs the bearer token.
namespace StandIn;

public static class Transcription
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/openai/audio/transcriptions", async (HttpContext context) =>
        {
            if (!Keys.Bearer(context, "OpenAI:Whisper:Token")) return Results.Unauthorized();
            var form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : null;
            var file = form?.Files["file"];
            if (file == null) return Results.Json(new { error = new { message = "A file is required." } }, statusCode: 400);
            using var audio = new MemoryStream();
            await file.CopyToAsync(audio);
            var bytes = audio.ToArray();
            var text = $"{file.FileName}: {bytes.Length} bytes of audio for {form["model"]}";
            if (bytes.Length >= 44 && System.Text.Encoding.ASCII.GetString(bytes, 0, 4) == "RIFF")
            {
                var byteRate = BitConverter.ToInt32(bytes, 28);
                var dataSize = BitConverter.ToInt32(bytes, 40);
                text = $"{file.FileName}: {(double)dataSize / byteRate:0.##} seconds of WAV audio for {form["model"]}";
            }
            return Results.Json(new { text });
        });
    }
}
