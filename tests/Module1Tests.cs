/*
 * Drives Module1's native-facing helpers through raw pointers, the way native callers would. A
 * TfsServer is kept behind a handle allocated over a CIATfsData block, and a PendingChange array
 * behind a PendingChangesHandle. In both cases the order is allocate, set, read back, free, and a
 * freed handle's first int reads 0. CopyStringSafe is checked for copy length, stopping at a NUL,
 * and truncation.
 */
using Native;
using Microsoft.TeamFoundation.VersionControl.Client;
using TelnoRex;
using Xunit;

public class Module1Tests
{
    [Fact]
    public unsafe void M1_KeepsATfsServerAndResetDisconnectsIt()
    {
        using (Sandbox box = new Sandbox())
        {
            box.Added();
            TfsServer server = new TfsServer();
            Assert.True(server.ConnectToProjectCollection(box.ProjectFile, box.Uri, null));
            CIATfsData data;
            // The stack block's own address is passed as the handle place, so the handle sits at
            // the start of the 92-byte data block.
            TfsServerHandle* handle = Module1.AllocateTfsServerHandle((TfsServerHandle*)&data);
            Module1.SetTfsServer(handle, server);
            Assert.Same(server, Module1.GetTfsServer(handle));
            int* fields = (int*)&data;
            // The block is 23 ints (92 / 4), so indexes 3, 20, 21 and 22 all lie inside it; each
            // is set to 1 so the reset can be seen zeroing it.
            fields[3] = fields[20] = fields[21] = fields[22] = 1;

            Module1.ResetTfsData(&data);
            Assert.False(server.HasAuthenticated());
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { fields[3], fields[20], fields[21], fields[22] });
            // Resetting disconnects the server but leaves it reachable through the handle until
            // the handle is freed.
            Assert.Same(server, Module1.GetTfsServerFromHandle(handle));
            Module1.FreeTfsServerHandle(handle);
            Assert.Equal(0, *(int*)handle);
        }
    }

    [Fact]
    public unsafe void M2_HandsPendingChangesBackThroughTheHandle()
    {
        PendingChangesHandle handle;
        PendingChange[] changes = new PendingChange[1];
        Module1.AllocatePendingChangesHandle(&handle);
        // A freshly allocated handle holds no array, so reading it gives null.
        Assert.Null(Module1.GetPendingChanges(&handle));
        Module1.SetPendingChanges(&handle, changes);
        Assert.Same(changes, Module1.GetPendingChanges(&handle));
        Module1.FreePendingChangesHandle(&handle);
        Assert.Equal(0, *(int*)&handle);
    }

    [Fact]
    public unsafe void M7_CopyStringSafeCopiesStopsAtNulAndTruncates()
    {
        char* dest = stackalloc char[8];
        uint length;
        fixed (char* src = "abc\0def")
        {
            // The count of 7 would reach "def", but copying stops at the NUL after "abc", giving
            // length 3.
            Assert.Equal(0, Module1.CopyStringSafe(dest, 8, &length, src, 7));
            Assert.Equal("abc", new string(dest));
            Assert.Equal(3u, length);
            // A count of 2 copies only "ab", even though the NUL lies further on.
            Assert.Equal(0, Module1.CopyStringSafe(dest, 8, &length, src, 2));
            Assert.Equal("ab", new string(dest));
            // A 3-char destination holds only "ab" plus its terminator, so the copy is cut to
            // length 2 and a nonzero code comes back.
            Assert.Equal(-2147024774, Module1.CopyStringSafe(dest, 3, &length, src, 7));
            Assert.Equal("ab", new string(dest));
            Assert.Equal(2u, length);
        }
    }
}
