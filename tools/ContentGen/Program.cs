/*
 * Writes binary content files under the folder given as the first argument, or src/Content by
 * default. They are an effect .xnb built from two GLSL files stored next to the tool's assembly,
 * three model .xnb files and three XACT audio files. Each .xnb goes through Xnb, which builds the
 * reader table and body in memory first so the header can hold the total size. Open creates the
 * folders and prints each path. Every field is written little-endian by BinaryWriter, and
 * Write(string) adds a 7-bit length prefix in front of each string.
 */
using System;
using System.IO;
using System.Text;

/// <summary>
/// Writes the content mgcb cannot build on this machine, in the formats MonoGame 3.8.3 reads:
/// the GroundEffect (an MGFX effect with GLSL shaders), the models (city, city_noGround and the
/// KO sign anims/ko with its animation clip) and the XACT engine, wave bank and sound bank.
/// Usage: dotnet run --project tools/ContentGen -- src/Content
/// </summary>
static class Program
{
    /// <summary>
    /// Assembly-name suffix appended to the graphics readers' type names.
    /// </summary>
    const string GfxReaders = ", Microsoft.Xna.Framework.Graphics";
    /// <summary>
    /// Set once in Main before anything is written; Open builds every path from it.
    /// </summary>
    static string outDir;

    static void Main(string[] args)
    {
        outDir = args.Length > 0 ? args[0] : "src/Content";
        // The GLSL sources are read from the folder of the tool's own assembly, not from the
        // working directory.
        string src = Path.GetDirectoryName(typeof(Program).Assembly.Location);
        WriteGroundEffect(File.ReadAllText(Path.Combine(src, "GroundEffect.vert")),
                          File.ReadAllText(Path.Combine(src, "GroundEffect.frag")));
        WriteModel("city", false);
        WriteModel("city_noGround", false);
        WriteModel("anims/ko", true);
        WriteAudio();
    }

    static BinaryWriter Open(string name)
    {
        // The name may contain subfolders such as anims/ko or audio/Game.xgs, and their folders
        // are created first.
        string path = Path.Combine(outDir, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        Console.WriteLine(path);
        // File.Create replaces any earlier file; the caller disposes the writer.
        return new BinaryWriter(File.Create(path));
    }

    /// <summary>
    /// An uncompressed DesktopGL .xnb: header, type readers, shared resource count, then the body
    /// (the primary object followed by the shared resources).
    /// </summary>
    static void Xnb(string name, string[] readers, int sharedCount, Action<BinaryWriter> body)
    {
        // The reader table and body go to memory first, so their length is known when the header
        // is written.
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        // Each reader is written as its type name plus version 0. Objects later point to a reader
        // by its 1-based place in this list.
        w.Write7BitEncodedInt(readers.Length);
        foreach (string r in readers)
        {
            w.Write(r);
            w.Write(0);
        }
        w.Write7BitEncodedInt(sharedCount);
        body(w);
        using (var f = Open(name + ".xnb"))
        {
            // Header: XNBd, the bytes 5 and 0, then the file size. That size is 10 header bytes (4
            // + 1 + 1 + 4) plus everything written in memory.
            f.Write(Encoding.ASCII.GetBytes("XNBd"));
            f.Write((byte)5);
            f.Write((byte)0);
            f.Write((int)ms.Length + 10);
            f.Write(ms.ToArray());
        }
    }

    /// <summary>
    /// Writes a 4x4 matrix as 16 floats in row order: the scale on the diagonal and x, y, z in the
    /// fourth row, where a translation sits in XNA's row-vector layout.
    /// </summary>
    static void WriteMatrix(BinaryWriter w, float scale, float x, float y, float z)
    {
        float[] m = { scale, 0, 0, 0, 0, scale, 0, 0, 0, 0, scale, 0, x, y, z, 1 };
        foreach (float f in m)
            w.Write(f);
    }

    // ---------------------------------------------------------------- GroundEffect (MGFX 10, OpenGL)

    static void WriteGroundEffect(string vertexGlsl, string pixelGlsl)
    {
        // The body is built in memory so that a hash of the finished bytes can be written ahead of
        // it.
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        // One constant buffer of the vertex shader: World, View, Projection (parameters 0-2).
        w.Write(1);
        w.Write("vs_uniforms_vec4");
        // 192 bytes hold three 64-byte matrices at offsets 0, 64 and 128, which the loop writes
        // next to parameter indices 0 to 2.
        w.Write((short)192);
        w.Write(3);
        for (int i = 0; i < 3; i++)
        {
            w.Write(i);
            w.Write((ushort)(i * 64));
        }
        w.Write(2);
        // Vertex shader: constant buffer 0, attributes POSITION0 and TEXCOORD0.
        WriteShader(w, true, vertexGlsl);
        w.Write((byte)0);
        w.Write((byte)1);
        w.Write((byte)0);
        w.Write((byte)2);
        // Each attribute: GLSL name, usage byte (0 or 2), index 0 and location 0 or 1.
        foreach (var (attr, usage, loc) in new[] { ("vs_v0", 0, 0), ("vs_v1", 2, 1) })
        {
            w.Write(attr);
            w.Write((byte)usage);
            w.Write((byte)0);
            w.Write((short)loc);
        }
        // Pixel shader: two 2D samplers on texture slots 0 and 1, bound to parameters 3 and 4.
        WriteShader(w, false, pixelGlsl);
        w.Write((byte)2);
        for (int s = 0; s < 2; s++)
        {
            // Each sampler: a 0 byte, texture slot s, sampler slot s, a false flag, the GLSL name
            // and the parameter it binds. For s = 1 this gives ps_s1 on slot 1 bound to parameter
            // 4.
            w.Write((byte)0);
            w.Write((byte)s);
            w.Write((byte)s);
            w.Write(false);
            w.Write("ps_s" + s);
            w.Write((byte)(3 + s));
        }
        w.Write((byte)0);
        w.Write((byte)0);
        // Parameters: three 4x4 float matrices (identity), two Texture2D objects.
        w.Write(5);
        foreach (string name in new[] { "World", "View", "Projection" })
        {
            // Each matrix parameter is followed by its default value, the identity matrix (scale
            // 1, no offset).
            WriteParameterHead(w, 2, 3, name, 4, 4);
            WriteMatrix(w, 1, 0, 0, 0);
        }
        // The texture parameters have 0 rows and 0 columns and no default value.
        WriteParameterHead(w, 3, 7, "Texture", 0, 0);
        WriteParameterHead(w, 3, 7, "ShadowTexture", 0, 0);
        // One technique with one pass: vertex shader 0, pixel shader 1, no render states.
        w.Write(1);
        w.Write("Ground");
        w.Write(0);
        w.Write(1);
        w.Write("P0");
        w.Write(0);
        w.Write(0);
        w.Write(1);
        w.Write(false);
        w.Write(false);
        w.Write(false);
        // The same marker value that the Xnb callback writes first also closes the body.
        w.Write(0x5846474D);

        byte[] body = ms.ToArray();
        // A 32-bit hash of the body: start from a fixed value, then for each byte XOR it in and
        // multiply, wrapping on overflow. The constant is above int.MaxValue, so casting it needs
        // unchecked to compile.
        int key = unchecked((int)2166136261);
        foreach (byte b in body)
            key = unchecked((key ^ b) * 16777619);
        // Reader index 1 selects EffectReader; the file has no shared resources.
        Xnb("GroundEffect", new[] { "Microsoft.Xna.Framework.Content.EffectReader" + GfxReaders }, 0, x =>
        {
            x.Write7BitEncodedInt(1);
            // Length of what follows: the marker, the two bytes 10 and 0 and the key (4 + 1 + 1 +
            // 4 = 10 bytes), plus the body.
            x.Write(body.Length + 10);
            x.Write(0x5846474D);
            x.Write((byte)10);
            x.Write((byte)0);
            x.Write(key);
            x.Write(body);
        });
    }

    /// <summary>
    /// Writes a vertex flag, the byte length and the GLSL text with no terminator; any character
    /// outside ASCII turns into '?'.
    /// </summary>
    static void WriteShader(BinaryWriter w, bool vertex, string glsl)
    {
        byte[] code = Encoding.ASCII.GetBytes(glsl);
        w.Write(vertex);
        w.Write(code.Length);
        w.Write(code);
    }

    /// <summary>
    /// Writes class, type and name, then an empty string and an int 0, then rows and columns, then
    /// two int 0s. Matrix parameters follow this with their default values.
    /// </summary>
    static void WriteParameterHead(BinaryWriter w, byte cls, byte type, string name, byte rows, byte cols)
    {
        w.Write(cls);
        w.Write(type);
        w.Write(name);
        w.Write("");
        w.Write(0);
        w.Write(rows);
        w.Write(cols);
        w.Write(0);
        w.Write(0);
    }

    // ---------------------------------------------------------------- Models

    /// <summary>
    /// One root bone. The city models have no mesh; the KO sign is a flat yellow panel on the root
    /// bone, and its Tag holds the clip "Take 001" (2 s) that scales the bone in and settles.
    /// </summary>
    static void WriteModel(string name, bool koSign)
    {
        // The KO sign adds readers for its tag data and its shared resources. Their places in this
        // list are the indices written below: 2 StringReader, 3 ModelDataReader, 4 vertex buffer,
        // 5 index buffer, 6 BasicEffect, 7 vertex declaration.
        var readers = koSign
            ? new[] { "Microsoft.Xna.Framework.Content.ModelReader" + GfxReaders,
                      "Microsoft.Xna.Framework.Content.StringReader",
                      "CustomModelAnimation.ModelDataReader, Stubs",
                      "Microsoft.Xna.Framework.Content.VertexBufferReader" + GfxReaders,
                      "Microsoft.Xna.Framework.Content.IndexBufferReader" + GfxReaders,
                      "Microsoft.Xna.Framework.Content.BasicEffectReader" + GfxReaders,
                      "Microsoft.Xna.Framework.Content.VertexDeclarationReader" + GfxReaders }
            : new[] { "Microsoft.Xna.Framework.Content.ModelReader" + GfxReaders,
                      "Microsoft.Xna.Framework.Content.StringReader" };
        Xnb(name, readers, koSign ? 3 : 0, w =>
        {
            // The model object uses reader 1, then comes one bone whose name is a string object
            // (reader 2) with an identity transform.
            w.Write7BitEncodedInt(1);
            w.Write(1u);
            w.Write7BitEncodedInt(2);
            w.Write("Root");
            WriteMatrix(w, 1, 0, 0, 0);
            // The only bone gets a 0 byte and a child count of 0.
            w.Write((byte)0);
            w.Write(0u);
            if (!koSign)
            {
                // City models: zero meshes, a byte 1 that refers to the only bone counted from 1,
                // and a null tag written as 0.
                w.Write(0);
                w.Write((byte)1);
                w.Write7BitEncodedInt(0);
                return;
            }
            // One mesh named KO on bone 1, with a bounding sphere at the origin of radius 230.
            // That radius covers the panel's corners, which lie sqrt(200² + 100²) ≈ 224 away.
            w.Write(1);
            w.Write7BitEncodedInt(2);
            w.Write("KO");
            w.Write((byte)1);
            foreach (float f in new float[] { 0, 0, 0, 230 })
                w.Write(f);
            w.Write7BitEncodedInt(0);
            w.Write(1);
            // One part: vertex offset 0, 4 vertices, start index 0 and 4 triangles (the 12 indices
            // below, 3 per triangle).
            foreach (int i in new[] { 0, 4, 0, 4 })
                w.Write(i);
            w.Write7BitEncodedInt(0);
            // References 1, 2 and 3 point to the shared resources in the order they are written
            // after the main object: vertex buffer, index buffer, effect.
            w.Write7BitEncodedInt(1);
            w.Write7BitEncodedInt(2);
            w.Write7BitEncodedInt(3);
            w.Write((byte)1);
            // Tag: the ModelData the stubs' reader reads.
            w.Write7BitEncodedInt(3);
            w.Write(1);
            w.Write("Take 001");
            w.Write(TimeSpan.FromSeconds(2).Ticks);
            // Keys as (seconds, scale): 0 → 0.2, 0.3 → 1.2, 0.5 → 1 and 2 → 1. The panel grows
            // from a fifth of its size, overshoots by a fifth, settles by 0.5 s and then holds
            // until 2 s.
            float[,] keys = { { 0f, 0.2f }, { 0.3f, 1.2f }, { 0.5f, 1f }, { 2f, 1f } };
            w.Write(keys.GetLength(0));
            for (int k = 0; k < keys.GetLength(0); k++)
            {
                // Each key holds bone 0, its time in ticks and its scale matrix.
                w.Write(0);
                w.Write(TimeSpan.FromSeconds(keys[k, 0]).Ticks);
                WriteMatrix(w, keys[k, 1], 0, 0, 0);
            }
            // Shared resources: vertex buffer (position, normal), index buffer, BasicEffect.
            w.Write7BitEncodedInt(4);
            // Stride 24, which is six floats, then two elements given as offset, format, usage and
            // index: (0, 2, 0, 0) and (12, 2, 3, 0).
            w.Write(24);
            w.Write(2);
            foreach (int v in new[] { 0, 2, 0, 0, 12, 2, 3, 0 })
                w.Write(v);
            w.Write(4u);
            // Four corners at x ±200 and y ±100 with z 0, each with the normal (0, 0, 1).
            foreach (var (x, y) in new[] { (-200, 100), (200, 100), (-200, -100), (200, -100) })
                foreach (float f in new float[] { x, y, 0, 0, 0, 1 })
                    w.Write(f);
            w.Write7BitEncodedInt(5);
            // 16-bit indices in 24 bytes, which is 12 shorts. The second six repeat the first six
            // triangles with reversed winding, so one triangle of each pair faces the viewer from
            // either side.
            w.Write(true);
            w.Write(24);
            foreach (short i in new short[] { 0, 1, 2, 2, 1, 3, 0, 2, 1, 2, 3, 1 })
                w.Write(i);
            w.Write7BitEncodedInt(6);
            // Empty texture name, diffuse (1, 0.8, 0), emissive (0.3, 0.2, 0), specular (0, 0, 0),
            // specular power 16 and alpha 1; the closing false turns vertex colours off.
            w.Write("");
            foreach (float f in new float[] { 1, 0.8f, 0, 0.3f, 0.2f, 0, 0, 0, 0, 16, 1 })
                w.Write(f);
            w.Write(false);
        });
    }

    // ---------------------------------------------------------------- XACT audio

    const string WaveBankName = "Waves";

    /// <summary>
    /// audio/Game.xgs (categories Global, Default, Music), audio/Waves.xwb (two silent 16-bit mono
    /// PCM waves: a short one for effects, a one-second one for music) and audio/Sounds.xsb with one
    /// cue per Sounds member, named after it; the music cues loop their wave.
    /// </summary>
    static void WriteAudio()
    {
        // The categories are written as fixed 10-byte records, followed by their names, each
        // ending in a null byte.
        string[] categories = { "Global", "Default", "Music" };
        using (var w = Open("audio/Game.xgs"))
        {
            w.Write(Encoding.ASCII.GetBytes("XGSF"));
            w.Write((ushort)46);
            w.Write((ushort)42);
            w.Write((ushort)0);
            w.Write(0L);
            w.Write((byte)1);
            w.Write((ushort)categories.Length);
            foreach (ushort v in new ushort[] { 0, 0, 0, 0, 0, 0 })
                w.Write(v);
            // 77 is the header size: 4 + 3×2 + 8 + 1 + 2 + 6×2 + 11×4. The names start after the 3
            // × 10 record bytes, at 107.
            const int catsOffset = 77, namesOffset = catsOffset + 30;
            foreach (int v in new[] { catsOffset, 0, 0, 0, 0, 0, namesOffset, 0, 0, 0, 0 })
                w.Write(v);
            foreach (string c in categories)
            {
                // Every record is 1 + 4 + 1 + 2 + 1 + 1 = 10 bytes, whatever the category.
                w.Write((byte)0xff);
                w.Write(0);
                w.Write((byte)0);
                w.Write((ushort)0);
                w.Write((byte)0xb4);
                w.Write((byte)2);
            }
            foreach (string c in categories)
                w.Write(Encoding.ASCII.GetBytes(c + "\0"));
        }

        const int rate = 22050;
        // Byte lengths at 16-bit mono: 22050 / 5 × 2 = 8820, which is 0.2 s, and 22050 × 2 =
        // 44100, which is 1 s.
        int[] lengths = { rate / 5 * 2, rate * 2 };
        using (var w = Open("audio/Waves.xwb"))
        {
            // 52 is the 12-byte start plus ten ints. The 96-byte bank data ends at 148, where 24
            // bytes of metadata per wave begin, and the sample data starts at 2048.
            const int dataOffset = 52, metaOffset = dataOffset + 96, playOffset = 2048;
            w.Write(Encoding.ASCII.GetBytes("WBND"));
            w.Write(46);
            w.Write(44);
            foreach (int v in new[] { dataOffset, 96, metaOffset, 24 * lengths.Length, 0, 0, 0, 0,
                                      playOffset, lengths[0] + lengths[1] })
                w.Write(v);
            // These eight fields total 4 + 4 + 64 + 4 + 4 + 4 + 4 + 8 = 96 bytes, the segment size
            // given above.
            w.Write(0);
            w.Write(lengths.Length);
            w.Write(Encoding.ASCII.GetBytes(WaveBankName.PadRight(64, '\0')));
            w.Write(24);
            w.Write(0);
            w.Write(4);
            w.Write(0);
            w.Write(0L);
            // PCM, one channel, 22050 Hz, block align 2, 16 bits.
            int format = (1 << 2) | (rate << 5) | (2 << 23) | (1 << 31);
            int offset = 0;
            foreach (int len in lengths)
            {
                // For each wave: the sample count (bytes / 2) shifted left by 4, the format, the
                // offset into the data region, the byte length and two zeros. For example, 8820
                // bytes gives 4410 << 4.
                foreach (int v in new[] { (len / 2) << 4, format, offset, len, 0, 0 })
                    w.Write(v);
                offset += len;
            }
            // Zero padding from the end of the metadata up to 2048: 2048 − 148 − 48 = 1852 bytes.
            w.Write(new byte[playOffset - metaOffset - 24 * lengths.Length]);
            // The data region: 8820 + 44100 = 52920 zero bytes, the length given in the header.
            w.Write(new byte[offset]);
        }

        // Cue names and their order come from the Sounds enum, so cue i belongs to member i; the
        // names are joined with null bytes.
        string[] cues = Enum.GetNames(typeof(AvatarFighter.Sounds));
        byte[] names = Encoding.ASCII.GetBytes(string.Join("\0", cues) + "\0");
        using (var w = Open("audio/Sounds.xsb"))
        {
            // 74 is the header size: 4 + 3×2 + 8 + 1 + 4×2 + 1 + 3×2 + 10×4. After it come 5 bytes
            // per cue, the 64-byte bank name, the names and then the sounds.
            const int cuesOffset = 74;
            int bankOffset = cuesOffset + 5 * cues.Length, namesOffset = bankOffset + 64, soundsOffset = namesOffset + names.Length;
            w.Write(Encoding.ASCII.GetBytes("SDBK"));
            w.Write((ushort)46);
            w.Write((ushort)43);
            w.Write((ushort)0);
            w.Write(0L);
            w.Write((byte)1);
            w.Write((ushort)cues.Length);
            w.Write((ushort)0);
            w.Write((ushort)0);
            w.Write((ushort)cues.Length);
            w.Write((byte)1);
            w.Write((ushort)cues.Length);
            w.Write((ushort)names.Length);
            w.Write((ushort)0);
            foreach (int v in new[] { cuesOffset, 0, namesOffset, 0, 0, 0, bankOffset, 0, 0, soundsOffset })
                w.Write(v);
            // Simple cues, each pointing at its own sound of 36 bytes.
            for (int i = 0; i < cues.Length; i++)
            {
                // Each cue: a byte 4 and the file offset of its sound, with sounds 36 bytes apart.
                w.Write((byte)4);
                w.Write(soundsOffset + 36 * i);
            }
            w.Write(Encoding.ASCII.GetBytes(WaveBankName.PadRight(64, '\0')));
            w.Write(names);
            for (int i = 0; i < cues.Length; i++)
            {
                // Any enum name that contains Music gets the looping form.
                bool music = cues[i].Contains("Music");
                long start = w.BaseStream.Position;
                // A complex sound with one clip whose one event plays the wave; 255 loops forever.
                w.Write((byte)1);
                w.Write((ushort)(music ? 2 : 1));
                w.Write((byte)0xb4);
                w.Write((short)0);
                w.Write((byte)0);
                w.Write((ushort)0);
                w.Write((byte)1);
                w.Write((byte)0xb4);
                // The offset of this record plus 19, which is the byte just after the two zero
                // ushorts that follow.
                w.Write((uint)(start + 19));
                w.Write((ushort)0);
                w.Write((ushort)0);
                w.Write((byte)1);
                w.Write(1u);
                w.Write((ushort)0);
                w.Write((byte)0);
                w.Write((byte)0);
                // The record comes to 36 bytes in total, which matches the stride used in the cue
                // table.
                w.Write((ushort)(music ? 1 : 0));
                w.Write((byte)0);
                w.Write((byte)(music ? 255 : 0));
                w.Write((ushort)0);
                w.Write((ushort)0);
            }
        }
    }
}
