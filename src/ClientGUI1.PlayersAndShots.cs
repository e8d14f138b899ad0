/*
 * Advances the players and their shots by one game step. WorkPlayers moves each player through a
 * state machine on Modus values 0 to 5, handling the entry onto the board, movement, turning, the
 * life markers and the steps after a hit. WorkLaser moves the shot of each active player and
 * resolves hits on other shots, on other players and on monsters, adding score and steering the
 * shot sound. GetFreeDir picks a random open direction. All three share the Player and Monster
 * lists and gameBoard: each reads an entry into a local, changes it and stores it back. Positions
 * are a tile coordinate plus a pixel offset that carries into the tile at ±32.
 */
using System;
using System.Windows.Forms;
using System.Threading;
										  

namespace Tribes
{
    public partial class  ClientGUI1 : Form
    {
        /// <summary>
        /// Runs one step for every player. It first waits out a pause and then polls input. Next it
        /// updates the step timers that are shared by all players, and then it switches on each
        /// player's Modus.
        /// </summary>
        public void WorkPlayers()
        {
            // Input is still polled every 500 ms during a pause. The loop also ends once
            // WorkerAlive is false.
            while (bPause && WorkerAlive)
            {
                Thread.Sleep(500);
                ReadUserInput();
            }
            // One input poll per step, made before any player state below is read.
            ReadUserInput();

            // Double-score time counts down by one per step. WorkLaser sets it to 120 or 180 when
            // a type 3 or type 4 monster is shot.
            if (iDoubleScore > 0)
                iDoubleScore--;

            // ReopenTimer is decremented only while it is positive. The tiles at (1,3) and (13,3)
            // are set only on the step where it goes from 1 to 0, so a timer already at 0 does
            // nothing.
            if (ReopenTimer > 0)
                if (--ReopenTimer == 0)
                {
                    gameBoard[1, 3].Ground = ClientGUI1.TileIndex.Gittertor;
                    gameBoard[13, 3].Ground = ClientGUI1.TileIndex.Gittertor2;
                    if (TEST > 0)
                        Report("Gates opened");
                }

            // Loops over each player slot. ShotReload is a plain per-step countdown that stops at
            // 0.
            for (int i = 0; i < PlayerMax; i++)
            {
                // All changes go into this local and are stored into Player[i] after the switch.
                ClientGUI1.PlayerTyp player = (ClientGUI1.PlayerTyp) Player[i];
                if (player.ShotReload > 0)
                    player.ShotReload = player.ShotReload - 1;
                switch (player.Modus)
                {
                    // Modus 0: every 8th Round, CountDown rises by one. Each time it reaches a
                    // multiple of 20, the remaining count 10 - CountDown/20 is reported. At
                    // CountDown 200 that count is 0 and the player moves to Modus 1, so from 0
                    // this takes 200 × 8 = 1600 rounds unless Modus is changed elsewhere first.
                    case 0:
                        if (Round % 8 == 0)
                        {
                            player.CountDown = player.CountDown + 1;
                            // Integer division makes CountDown/20*20 equal CountDown only for
                            // multiples of 20. For example, 40/20*20 = 40, but 41/20*20 = 40 as
                            // well, so 41 does not match.
                            if (player.CountDown/20*20 == player.CountDown)
                            {
                                if (TEST > 0)
                                {
                                    Report("Player " + (i + 1) + " CountDown " + (10 - player.CountDown/20));
                                }
                                if (10 - player.CountDown/20 == 0)
                                {
                                    if (TEST > 0)
                                        Report("Player " + (i + 1) + " Timeout");
                                    player.Modus = 1;
                                }
                            }
                        }
                        break;
                    // Modus 1 places the player on its start tile, sets its facing and opens the
                    // neighbouring tile. It then redraws the life markers and moves on to Modus 2
                    // in the same step.
                    case 1:
                        player.dy = 0;
                        player.dx = 0;
                        // These defaults (2,7), life column 1 and the _h life tile are kept only
                        // by index 1. The switch overrides them for every other index.
                        player.x = 2;
                        player.y = 7;
                        int lifeColumn = 1;
                        ClientGUI1.TileIndex lifeTile = ClientGUI1.TileIndex.PfeilLauf1_h;
                        player.Animat = 2;
                        // Index 0 starts at (12,7), index 1 at (2,7), index 3 at (12,0) and every
                        // other index at (2,0). Bottom-row players open the tile above them (y -
                        // 1) and top-row players the tile below them (y + 1); that is the tile
                        // Modus 2 walks into.
                        switch (i)
                        {
                            case 0:
                                player.x = 12;
                                lifeColumn = 13;
                                lifeTile = ClientGUI1.TileIndex.PfeilLauf1_v;
                                player.dir2 = 3;
                                player.dir = 3;
                                gameBoard[player.x, player.y - 1].Ground = ClientGUI1.TileIndex.Bridge2_6;
                                break;
                            case 1:
                                player.dir2 = 1;
                                player.dir = 1;
                                gameBoard[player.x, player.y - 1].Ground = ClientGUI1.TileIndex.Bridge1_5;
                                break;
                            case 3:
                                player.x = 12;
                                player.y = 0;
                                lifeColumn = 13;
                                lifeTile = (ClientGUI1.TileIndex) 352;
                                player.dir2 = 3;
                                player.dir = 3;
                                gameBoard[player.x, player.y + 1].Ground = ClientGUI1.TileIndex.Bridge2_6;
                                break;
                            default:
                                player.x = 2;
                                player.y = 0;
                                lifeTile = (ClientGUI1.TileIndex) 380;
                                player.dir2 = 1;
                                player.dir = 1;
                                gameBoard[player.x, player.y + 1].Ground = ClientGUI1.TileIndex.Bridge1_5;
                                break;
                        }
                        PlayFightSound2(player.x, player.y, 1);
                        player.Modus = 2;
                        // The start tile itself shows the life tile if more than one life remains,
                        // and Stern2 otherwise.
                        if (player.Live > 1)
                            gameBoard[player.x, player.y].Middle = lifeTile;
                        else
                            gameBoard[player.x, player.y].Middle = ClientGUI1.TileIndex.Stern2;
                        // Index 0 and 1 show up to four further lives in rows 7 to 4 of their life
                        // column, and the other indexes show up to three in rows 0 to 2. For
                        // example, player 0 with Live 3 gets life tiles at (12,7) and (13,7), and
                        // Stern2 at (13,6), (13,5) and (13,4).
                        if (i < 2)
                        {
                            if (player.Live > 2)
                                gameBoard[lifeColumn, 7].Middle = lifeTile;
                            else
                                gameBoard[lifeColumn, 7].Middle = ClientGUI1.TileIndex.Stern2;
                            if (player.Live > 3)
                                gameBoard[lifeColumn, 6].Middle = lifeTile;
                            else
                                gameBoard[lifeColumn, 6].Middle = ClientGUI1.TileIndex.Stern2;
                            if (player.Live > 4)
                                gameBoard[lifeColumn, 5].Middle = lifeTile;
                            else
                                gameBoard[lifeColumn, 5].Middle = ClientGUI1.TileIndex.Stern2;
                            if (player.Live > 5)
                                gameBoard[lifeColumn, 4].Middle = lifeTile;
                            else
                                gameBoard[lifeColumn, 4].Middle = ClientGUI1.TileIndex.Stern2;
                        }
                        else
                        {
                            if (player.Live > 2)
                                gameBoard[lifeColumn, 0].Middle = lifeTile;
                            else
                                gameBoard[lifeColumn, 0].Middle = ClientGUI1.TileIndex.Stern2;
                            if (player.Live > 3)
                                gameBoard[lifeColumn, 1].Middle = lifeTile;
                            else
                                gameBoard[lifeColumn, 1].Middle = ClientGUI1.TileIndex.Stern2;
                            if (player.Live > 4)
                                gameBoard[lifeColumn, 2].Middle = lifeTile;
                            else
                                gameBoard[lifeColumn, 2].Middle = ClientGUI1.TileIndex.Stern2;
                        }
                        // Grants 100 steps of protection from other players' shots. The counter
                        // runs down only in Modus 3, and WorkLaser does not score a hit on a
                        // player while it is above 0.
                        player.PvsPImunCtr = 100;
                        break;
                    // Modus 2: the player glides 2 pixels per step away from its start row, upward
                    // for index 0 and 1 and downward for the others. After 16 steps |dy| reaches
                    // 32, the offset is folded into y and the player becomes active.
                    case 2:
                        if (i < 2)
                            player.dy = player.dy - 2;
                        else
                            player.dy = player.dy + 2;
                        // Taking the absolute value lets one test serve both the upward (-32) and
                        // the downward (+32) glide.
                        if (System.Math.Abs(player.dy) == 32)
                        {
                            player.dy = 0;
                            if (i < 2)
                                player.y = player.y - 1;
                            else
                                player.y = player.y + 1;
                            // The tile just entered gets a ground tile chosen by player index. An
                            // index above 3 leaves the tile unchanged.
                            switch (i)
                            {
                                case 0:
                                    gameBoard[player.x, player.y].Ground = ClientGUI1.TileIndex.Free1;
                                    break;
                                case 1:
                                    gameBoard[player.x, player.y].Ground = ClientGUI1.TileIndex.Free2;
                                    break;
                                case 2:
                                    gameBoard[player.x, player.y].Ground = ClientGUI1.TileIndex.Free3;
                                    break;
                                case 3:
                                    gameBoard[player.x, player.y].Ground = ClientGUI1.TileIndex.Free4;
                                    break;
                            }
                            player.Modus = 3;
                        }
                        break;
                    // Modus 3 is the active player. Movement, turning and the walking animation
                    // run only while FireCtr is 0; otherwise Animat is set to 3 and FireCtr counts
                    // down by one per step.
                    case 3:
                        if (player.PvsPImunCtr > 0)
                            player.PvsPImunCtr = player.PvsPImunCtr - 1;
                        if (player.FireCtr == 0)
                        {
                            // FreeWay is asked for the current tile in the facing direction, and
                            // the player advances only when it returns 0. Players pass true as the
                            // last argument, while shots and GetFreeDir pass false.
                            if (player.bMove)
                            {
                                int wayAhead = FreeWay(player.x, player.y, player.dir, true);
                                if (wayAhead == 0)
                                {
                                    // Direction d uses the entries dirx[d*2] and diry[d*2], so
                                    // this method reads only the even entries of the tables. For
                                    // the next tile, a result of 2 shifts x by +10, 3 shifts it by
                                    // -10 (each with sound 3), 4 blocks the move, and any other
                                    // value takes a 2-pixel step.
                                    int wayNext = FreeWay(player.x + dirx[player.dir*2], player.y + diry[player.dir*2],
                                                       player.dir, true);
                                    if (wayNext == 2)
                                    {
                                        PlayFightSound(player.x, player.y, 3);
                                        player.x = player.x + 10;
                                    }
                                    else if (wayNext == 3)
                                    {
                                        PlayFightSound(player.x, player.y, 3);
                                        player.x = player.x - 10;
                                    }
                                    else if (wayNext != 4)
                                    {
                                        // Each step moves 2 pixels. When the offset reaches ±32 it
                                        // is reset and the tile coordinate changes by one, so one
                                        // tile takes 16 steps; for example, dx 30 + 2 = 32 becomes
                                        // dx 0 and x + 1. OldDir keeps the direction of the last
                                        // step taken.
                                        player.dx = player.dx + dirx[player.dir*2]*2;
                                        player.dy = player.dy + diry[player.dir*2]*2;
                                        if (player.dx == 32)
                                        {
                                            player.dx = 0;
                                            player.x = player.x + 1;
                                        }
                                        if (player.dx == -32)
                                        {
                                            player.dx = 0;
                                            player.x = player.x - 1;
                                        }
                                        if (player.dy == 32)
                                        {
                                            player.dy = 0;
                                            player.y = player.y + 1;
                                        }
                                        if (player.dy == -32)
                                        {
                                            player.dy = 0;
                                            player.y = player.y - 1;
                                        }
                                        player.OldDir = player.dir;
                                    }
                                }
                                else
                                {
                                    // When the way ahead is not open, a player still between tiles
                                    // may keep moving only if it now faces opposite to its last
                                    // step ((dir + 2) % 4 == OldDir). That walks it back toward
                                    // the tile it came from; in every other case bMove is cleared
                                    // and it stops.
                                    if ((player.dx != 0 || player.dy != 0) && player.OldDir == (player.dir + 2) % 4)
                                    {
                                        if (TEST > 0)
                                            Report("OTW Back");
                                        player.dx = player.dx + dirx[player.dir*2]*2;
                                        player.dy = player.dy + diry[player.dir*2]*2;
                                        if (player.dx == 32)
                                        {
                                            player.dx = 0;
                                            player.x = player.x + 1;
                                        }
                                        if (player.dx == -32)
                                        {
                                            player.dx = 0;
                                            player.x = player.x - 1;
                                        }
                                        if (player.dy == 32)
                                        {
                                            player.dy = 0;
                                            player.y = player.y + 1;
                                        }
                                        if (player.dy == -32)
                                        {
                                            player.dy = 0;
                                            player.y = player.y - 1;
                                        }
                                    }
                                    else
                                        player.bMove = false;
                                }
                            }
                            // dir2 holds a pending turn, with -1 meaning none. The turn is applied
                            // at once when the player sits exactly on a tile.
                            if (player.dir2 >= 0)
                            {
                                if (player.dx == 0 && player.dy == 0)
                                {
                                    player.dir = player.dir2;
                                    player.dir2 = -1;
                                }
                                else if (player.dir%2 == player.dir2%2)
                                {
                                    player.dir = player.dir2;
                                    player.dir2 = -1;
                                    if (System.Math.Abs(player.dx) == 2 || System.Math.Abs(player.dy) == 2)
                                    {
                                        player.dx = 0;
                                        player.dy = 0;
                                        if (TEST > 0)
                                            Report("Magnetic TurnAround");
                                    }
                                    else if (TEST > 0)
                                        Report("TurnAround");
                                    player.bMove = false;
                                }
                                else if (!player.bMove)
                                {
                                    // A turn onto the other axis while stopped between tiles works
                                    // by snapping, and only if FreeWay from the chosen tile in the
                                    // new direction returns 0. With 1 to 15 pixels of offset the
                                    // player is pulled back onto its current tile, and with 16 to
                                    // 31 it is pushed onto the next tile. dir2 is left set here,
                                    // so the aligned check on the next step clears it.
                                    if (player.dx > 0 && player.dx < 16 && player.dy == 0 &&
                                        FreeWay(player.x, player.y, player.dir2, false) == 0)
                                    {
                                        player.dx = 0;
                                        player.dir = player.dir2;
                                        if (TEST > 0)
                                            Report("Stuck dx1..15 checked");
                                    }
                                    if (player.dx < 0 && player.dx > -16 && player.dy == 0 &&
                                        FreeWay(player.x, player.y, player.dir2, false) == 0)
                                    {
                                        player.dx = 0;
                                        player.dir = player.dir2;
                                        if (TEST > 0)
                                            Report("Stuck dx-1..-15 checked");
                                    }
                                    if (player.dy > 0 && player.dy < 16 && player.dx == 0 &&
                                        FreeWay(player.x, player.y, player.dir2, false) == 0)
                                    {
                                        player.dy = 0;
                                        player.dir = player.dir2;
                                        if (TEST > 0)
                                            Report("Stuck dy1..15 checked");
                                    }
                                    if (player.dy < 0 && player.dy > -16 && player.dx == 0 &&
                                        FreeWay(player.x, player.y, player.dir2, false) == 0)
                                    {
                                        player.dy = 0;
                                        player.dir = player.dir2;
                                        if (TEST > 0)
                                            Report("Stuck dy-1..-15 checked");
                                    }
                                    // For example, dx 20 with dir2 along the y axis checks the
                                    // tile at x + 1. If that way is open, x becomes x + 1, dx
                                    // becomes 0 and dir takes dir2.
                                    if (player.dx >= 16 && player.dx < 32 && player.dy == 0 &&
                                        FreeWay(player.x + 1, player.y, player.dir2, false) == 0)
                                    {
                                        player.dx = 0;
                                        player.x = player.x + 1;
                                        player.dir = player.dir2;
                                        if (TEST > 0)
                                            Report("Stuck dx16..31 checked");
                                    }
                                    if (player.dx <= -16 && player.dx > -32 && player.dy == 0 &&
                                        FreeWay(player.x - 1, player.y, player.dir2, false) == 0)
                                    {
                                        player.dx = 0;
                                        player.x = player.x - 1;
                                        player.dir = player.dir2;
                                        if (TEST > 0)
                                            Report("Stuck dx-16..-31 checked");
                                    }
                                    if (player.dy >= 16 && player.dy < 32 && player.dx == 0 &&
                                        FreeWay(player.x, player.y + 1, player.dir2, false) == 0)
                                    {
                                        player.dy = 0;
                                        player.y = player.y + 1;
                                        player.dir = player.dir2;
                                        if (TEST > 0)
                                            Report("Stuck dy16..31 checked");
                                    }
                                    if (player.dy <= -16 && player.dy > -32 && player.dx == 0 &&
                                        FreeWay(player.x, player.y - 1, player.dir2, false) == 0)
                                    {
                                        player.dy = 0;
                                        player.y = player.y - 1;
                                        player.dir = player.dir2;
                                        if (TEST > 0)
                                            Report("Stuck dy-16..-31 checked");
                                    }
                                }
                            }
                            // The walking frame comes from the offset: 0–7 pixels gives 1, 8–15
                            // gives 2, 16–23 gives 3, which is shown as 1, and 24–31 gives 0. Each
                            // tile therefore plays the frames 1, 2, 1, 0.
                            int animStep = (System.Math.Abs(player.dx)/8 + System.Math.Abs(player.dy)/8 + 1)%4;
                            if (animStep < 3)
                                player.Animat = animStep;
                            else
                                player.Animat = 1;
                        }
                        else
                            player.Animat = 3;
                        if (player.FireCtr > 0)
                            player.FireCtr = player.FireCtr - 1;
                        break;
                    // Modus 4 counts steps after a hit. Sound 4 plays at 30. At 60, a player with
                    // lives left returns to Modus 0 and one without lives goes to Modus 5; the
                    // counter is reset in both cases.
                    case 4:
                        player.CountDown = player.CountDown + 1;
                        if (player.CountDown >= 60)
                        {
                            if (player.Live <= 0)
                            {
                                player.Modus = 5;
                                // Stored before the scan below, because the scan reads every slot
                                // from Player, this one included.
                                Player[i] = player;
                                // The game ends only when every slot, this one included, is in
                                // Modus 5.
                                bool allDead = true;
                                for (int j = 0; j < PlayerMax; j++)
                                {
                                    ClientGUI1.PlayerTyp other = (ClientGUI1.PlayerTyp) Player[j];
                                    if (other.Modus != 5)
                                        allDead = false;
                                }
                                bGameOver = allDead;
                                if (bGameOver)
                                {
                                    // When the game ends, any player below 1000 points sets
                                    // bHighScoreCheated. Phase 9 and lobby sound 16 follow.
                                    for (int k = 0; k < PlayerMax; k++)
                                    {
                                        ClientGUI1.PlayerTyp finalPlayer = (ClientGUI1.PlayerTyp) Player[k];
                                        if (finalPlayer.Score < 1000)
                                            bHighScoreCheated = true;
                                    }
                                    Phase = 9;
                                    PlayLobbySound(16);
                                }
                            }
                            else
                                player.Modus = 0;
                            player.CountDown = 0;
                        }
                        // This check comes after the reset at 60, so it fires exactly once per
                        // pass, on the 30th step.
                        if (player.CountDown == 30)
                        {
                            PlayFightSound(player.x, player.y, 4);
                        }
                        break;
                }
                // The single write-back of the player, shared by all Modus cases.
                Player[i] = player;
            }
        }

        /// <summary>
        /// Runs one step for the shot of every player in Modus 3. A shot moves 8 pixels per step,
        /// so it crosses a tile in 4 steps. It is tested against other shots, other players and
        /// monsters using pixel boxes built from the tile coordinate times tileWidth or tileHeight
        /// plus the offset.
        /// </summary>
        public void WorkLaser()
        {
            for (int i = 0; i < PlayerMax; i++)
            {
                ClientGUI1.PlayerTyp player = (ClientGUI1.PlayerTyp) Player[i];
                switch (player.Modus)
                {
                    case 3:
                        // fmode 0 means there is no shot, and any positive fmode travels. Only
                        // fmode 1 can hit players or monsters, and only another shot with fmode 1
                        // is tested for a shot-on-shot hit.
                        if (player.fmode > 0)
                        {
                            // The shot flies on only while FreeWay for its current tile is 0 and
                            // for the next tile is below 2. Otherwise fmode becomes 0 and the shot
                            // ends.
                            int shotWay = FreeWay(player.fx, player.fy, player.fdir, false);
                            if (shotWay == 0)
                            {
                                int shotNext = FreeWay(player.fx + dirx[player.fdir*2],
                                                    player.fy + diry[player.fdir*2], player.fdir, false);
                                if (shotNext < 2)
                                {
                                    player.fdx = player.fdx + dirx[player.fdir*2]*8;
                                    player.fdy = player.fdy + diry[player.fdir*2]*8;
                                    if (player.fdx == 32)
                                    {
                                        player.fdx = 0;
                                        player.fx = player.fx + 1;
                                    }
                                    if (player.fdx == -32)
                                    {
                                        player.fdx = 0;
                                        player.fx = player.fx - 1;
                                    }
                                    if (player.fdy == 32)
                                    {
                                        player.fdy = 0;
                                        player.fy = player.fy + 1;
                                    }
                                    if (player.fdy == -32)
                                    {
                                        player.fdy = 0;
                                        player.fy = player.fy - 1;
                                    }
                                    int shotLeft = 0;
                                    int shotRight = 0;
                                    int shotTop = 0;
                                    int shotBottom = 0;
                                    // Both edges of the box start at the shot's pixel position and
                                    // get fixed insets per direction. This gives a thin box along
                                    // the flight axis; for fdir 1 it spans x+16 to x+27 and y+12
                                    // to y+15.
                                    shotLeft = shotRight = player.fx*tileWidth + player.fdx;
                                    shotTop = shotBottom = player.fy*tileHeight + player.fdy;
                                    switch (player.fdir)
                                    {
                                        case 0:
                                            shotLeft += 15;
                                            shotRight += 17;
                                            shotTop += 4;
                                            shotBottom += 15;
                                            break;
                                        case 1:
                                            shotLeft += 16;
                                            shotRight += 27;
                                            shotTop += 12;
                                            shotBottom += 15;
                                            break;
                                        case 2:
                                            shotLeft += 15;
                                            shotRight += 17;
                                            shotTop += 17;
                                            shotBottom += 27;
                                            break;
                                        case 3:
                                            shotLeft += 4;
                                            shotRight += 21;
                                            shotTop += 12;
                                            shotBottom += 15;
                                            break;
                                    }
                                    for (int j = 0; j < PlayerMax; j++)
                                    {
                                        // The shooter is skipped, and other players are checked
                                        // only while they are in Modus 3.
                                        if (j != i)
                                        {
                                            ClientGUI1.PlayerTyp target = (ClientGUI1.PlayerTyp) Player[j];
                                            if (target.Modus == 3)
                                            {
                                                // For a shot-on-shot hit, the other shot's box is
                                                // rebuilt from its own position with per-direction
                                                // insets. Any overlap cancels both shots and stops
                                                // the other shot's sound. The other player's entry
                                                // is stored at once, since this loop holds only a
                                                // local.
                                                if (target.fmode == 1)
                                                {
                                                    int otherLeft = 0;
                                                    int otherRight = 0;
                                                    int otherTop = 0;
                                                    int otherBottom = 0;
                                                    otherLeft = otherRight = target.fx*tileWidth + target.fdx;
                                                    otherTop = otherBottom = target.fy*tileHeight + target.fdy;
                                                    switch (target.fdir)
                                                    {
                                                        case 0:
                                                            otherLeft += 15;
                                                            otherRight += 17;
                                                            otherTop += 4;
                                                            otherBottom += 15;
                                                            break;
                                                        case 1:
                                                            otherLeft += 16;
                                                            otherRight += 27;
                                                            otherTop += 12;
                                                            otherBottom += 15;
                                                            break;
                                                        case 2:
                                                            otherLeft += 15;
                                                            otherRight += 17;
                                                            otherTop += 17;
                                                            otherBottom += 27;
                                                            break;
                                                        case 3:
                                                            otherLeft += 4;
                                                            otherRight += 13;
                                                            otherTop += 14;
                                                            otherBottom += 15;
                                                            break;
                                                    }
                                                    // Two boxes overlap when neither lies wholly left,
                                                    // right, above or below the other. Edges that touch
                                                    // count as an overlap.
                                                    if (shotLeft <= otherRight && shotRight >= otherLeft && shotBottom >= otherTop &&
                                                        shotTop <= otherBottom)
                                                    {
                                                        player.fmode = 0;
                                                        target.fmode = 0;
                                                        if (TEST > 0)
                                                            Report("DuelShot!");
                                                        // Stopping the sound is guarded by an index check
                                                        // and a catch. If either fails, the handle is simply
                                                        // set to -1.
                                                        try
                                                        {
                                                            if (target.ShotSound >= 0 && GetSoundlistCount() > target.ShotSound)
                                                            {
                                                                StopSound(target.ShotSound);
                                                                target.ShotSound = -1;
                                                            }
                                                        }
                                                        catch
                                                        {
                                                            target.ShotSound = -1;
                                                        }
                                                        Player[j] = target;
                                                    }
                                                }
                                                // The target box is the tile inset by 3 pixels on
                                                // each side (offsets 3 to 28). A hit is scored only
                                                // once the target's PvsPImunCtr has run out; during
                                                // protection sound 5 plays and the shot keeps
                                                // flying.
                                                if (player.fmode == 1)
                                                {
                                                    int targetLeft = target.x*tileWidth + target.dx + 3;
                                                    int targetRight = target.x*tileWidth + target.dx + 28;
                                                    int targetTop = target.y*tileHeight + target.dy + 3;
                                                    int targetBottom = target.y*tileHeight + target.dy + 28;
                                                    if (shotLeft <= targetRight && shotRight >= targetLeft && shotTop <= targetBottom &&
                                                        shotBottom >= targetTop)
                                                        if (target.PvsPImunCtr <= 0)
                                                        {
                                                            // A hit ends the shot and gives 1000 points, or 2000
                                                            // while bDSD is set. The target goes to Modus 4 with
                                                            // CountDown 0, which starts its timing in
                                                            // WorkPlayers. It loses a life unless bDeathMatch is
                                                            // set.
                                                            player.fmode = 0;
                                                            int scoreFactor = 1;
                                                            if (bDSD)
                                                                scoreFactor = 2;
                                                            player.Score = player.Score + 1000*scoreFactor;
                                                            target.Modus = 4;
                                                            if (!bDeathMatch)
                                                                target.Live = target.Live - 1;
                                                            target.fmode = 0;
                                                            target.CountDown = 0;
                                                            if (TEST > 0)
                                                                Report("Player " + (j + 1) + " hit");
                                                            PlayFightSound(target.x, target.y, 6);
                                                            Player[j] = target;
                                                        }
                                                        else
                                                        {
                                                            if (TEST > 0)
                                                            {
                                                                Report("Player " + (j + 1) + " Imun:" + target.PvsPImunCtr);
                                                            }
                                                            PlayFightSound(target.x, target.y, 5);
                                                        }
                                                }
                                            }
                                        }
                                    }
                                    // Monsters are tested only in Modus 0 and with the same
                                    // 3-to-28 box. fmode is cleared on a hit but the loop does not
                                    // stop, so every monster overlapping the box on this step is
                                    // hit. monstersHit counts these hits for the sounds below.
                                    if (player.fmode == 1)
                                    {
                                        int monstersHit = 0;
                                        for (int k = 0; k < MonsterMax; k++)
                                        {
                                            ClientGUI1.MonsterTyp monster = (ClientGUI1.MonsterTyp) Monster[k];
                                            if (monster.Modus == 0)
                                            {
                                                int monsterLeft = monster.x*tileWidth + monster.dx + 3;
                                                int monsterRight = monster.x*tileWidth + monster.dx + 28;
                                                int monsterTop = monster.y*tileHeight + monster.dy + 3;
                                                int monsterBottom = monster.y*tileHeight + monster.dy + 28;
                                                if (shotLeft <= monsterRight && shotRight >= monsterLeft && shotTop <= monsterBottom && shotBottom >= monsterTop)
                                                {
                                                    player.fmode = 0;
                                                    monster.Modus = 1;
                                                    monster.CountDown = 0;
                                                    int monsterFactor = 1;
                                                    if (bDSD)
                                                        monsterFactor = 2;
                                                    // Points by monster Typ before doubling are 100,
                                                    // 200, 500, 1000 and 2500 for Typ 0 to 4. Any other
                                                    // Typ scores nothing but is still marked as hit.
                                                    switch (monster.Typ)
                                                    {
                                                        case 0:
                                                            player.Score = player.Score + 100*monsterFactor;
                                                            break;
                                                        case 1:
                                                            player.Score = player.Score + 200*monsterFactor;
                                                            break;
                                                        case 2:
                                                            player.Score = player.Score + 500*monsterFactor;
                                                            break;
                                                        case 3:
                                                            player.Score = player.Score + 1000*monsterFactor;
                                                            // For Typ 3, WorlukSound is stopped and row 7,
                                                            // columns 5 to 9, gets tiles 50 to 54. 120 steps of
                                                            // iDoubleScore start and bDSD is set, and the
                                                            // monster goes to Modus 4 with CountDown 100.
                                                            if (WorlukSound >= 0 && GetSoundlistCount() > WorlukSound)
                                                            {
                                                                StopSound(WorlukSound);
                                                                WorlukSound = -1;
                                                            }
                                                            PlayFightSound(monster.x, monster.y, 10);
                                                            if (TEST > 0)
                                                                Report("Double Score");
                                                            for (int slot = 0; slot < 5; slot++)
                                                                gameBoard[5 + slot, 7].Ground =
                                                                    (TileIndex) (50 + slot);
                                                            iDoubleScore = 120;
                                                            bDSD = true;
                                                            monster.CountDown = 100;
                                                            monster.Modus = 4;
                                                            // RandNext(4) is called first, so a random number is
                                                            // drawn on every such hit with Dungeon above 1. In
                                                            // dungeons 2 and 19, bWizard is set whatever the
                                                            // draw; Dungeon 1 and below never set it.
                                                            if (Dungeon > 1)
                                                                if (RandNext(4) == 0 || Dungeon == 2 || Dungeon == 19)
                                                                {
                                                                    bWizard = true;
                                                                    monster.Modus = 2;
                                                                    monster.CountDown = 0;
                                                                }
                                                            break;
                                                        case 4:
                                                            PlayFightSound(monster.x, monster.y, 19);
                                                            // Typ 4 uses tiles 276 to 280 in the same row, 180
                                                            // steps of iDoubleScore and bWorlord.
                                                            player.Score = player.Score + 2500*monsterFactor;
                                                            for (int slot = 0; slot < 5; slot++)
                                                                gameBoard[5 + slot, 7].Ground =
                                                                    (TileIndex) (276 + slot);
                                                            iDoubleScore = 180;
                                                            bWorlord = true;
                                                            monster.CountDown = 100;
                                                            monster.Modus = 4;
                                                            break;
                                                    }
                                                    // HiScoreEntry is a one-time threshold: once it is
                                                    // passed, sound 14 plays and it becomes -1, so this
                                                    // can fire only once. A value of 0 or less disables
                                                    // the check.
                                                    if (player.Score > HiScoreEntry && HiScoreEntry > 0)
                                                    {
                                                        PlayLobbySound(14);
                                                        HiScoreEntry = -1;
                                                        bHighScoreReached = true;
                                                    }
                                                    monster.fmode = 0;
                                                    MonsterCtr++;
                                                    monstersHit++;
                                                    if (TEST > 0)
                                                        Report(MonsterCtr + ". Monster hit.");
                                                    PlayFightSound(player.fx, player.fy, 4);
                                                }
                                                // Every Modus 0 monster is stored back, whether hit
                                                // or not.
                                                Monster[k] = monster;
                                            }
                                        }
                                        // Two monsters hit in one step play sound 2, and three or
                                        // more play sound 14. A single hit gets only the
                                        // per-monster sound 4 above.
                                        if (monstersHit == 2)
                                        {
                                            PlayFightSound(player.fx, player.fy, 2);
                                        }
                                        if (monstersHit > 2)
                                        {
                                            PlayFightSound(player.fx, player.fy, 14);
                                        }
                                    }
                                    // The shot sound is steered only at tile boundaries, when fdx
                                    // and fdy are both 0, which is every 4th step of flight.
                                    if (player.fmode == 1)
                                    {
                                        try
                                        {
                                            if (player.fdx == 0 && player.fdy == 0)
                                            {
                                                // The index check keeps a handle outside the sound
                                                // list from reaching ControlSound; such a handle is
                                                // set to -1 instead.
                                                if (player.ShotSound >= 0 && GetSoundlistCount() > player.ShotSound)
                                                {
                                                    // nearest starts at 20 and becomes the smallest
                                                    // Manhattan distance in tiles from the shot to any
                                                    // player slot, whatever its Modus and the shooter
                                                    // included. ControlSound gets 4 - nearest: a player
                                                    // 1 tile away gives 3, one 7 tiles away gives -3,
                                                    // and with nobody closer than 20 it gets -16.
                                                    int nearest = 20;
                                                    for (int n = 0; n < PlayerMax; n++)
                                                    {
                                                        ClientGUI1.PlayerTyp listener =
                                                            (ClientGUI1.PlayerTyp) Player[n];
                                                        if (System.Math.Abs(player.fx - listener.x) +
                                                            System.Math.Abs(player.fy - listener.y) < nearest)
                                                            nearest = System.Math.Abs(player.fx - listener.x) +
                                                                    System.Math.Abs(player.fy - listener.y);
                                                    }
                                                    ControlSound(player.fx, 4 - nearest, player.ShotSound,
                                                                 player.ShotFrequency);
                                                }
                                                else
                                                    player.ShotSound = -1;
                                            }
                                        }
                                        catch
                                        {
                                            player.ShotSound = -1;
                                            if (TEST > 0)
                                                Report("Exception Sound Effect");
                                        }
                                    }
                                }
                                else
                                    player.fmode = 0;
                            }
                            else
                                player.fmode = 0;
                            // A shot that ended while FireCtr is still running keeps its sound a
                            // little longer. ShotSoundCtrCtr is set to 4 and drops to 3 at once,
                            // so the stop below happens on the third following step. If the
                            // counter is already 0, the sound stops in this same step.
                            if (player.fmode == 0 && player.FireCtr > 0)
                                player.ShotSoundCtrCtr = 4;
                        }
                        // This counts down for every Modus 3 player, with or without a shot, so
                        // the delay keeps running after the shot is gone.
                        if (player.ShotSoundCtrCtr > 0)
                            player.ShotSoundCtrCtr = player.ShotSoundCtrCtr - 1;
                        if (player.fmode == 0 && player.ShotSoundCtrCtr == 0)
                            try
                            {
                                if (player.ShotSound >= 0 && GetSoundlistCount() > player.ShotSound)
                                {
                                    StopSound(player.ShotSound);
                                    player.ShotSound = -1;
                                }
                            }
                            catch
                            {
                                player.ShotSound = -1;
                                if (TEST > 0)
                                    Report("Exception Sound Stop");
                            }
                        break;
                }
                Player[i] = player;
            }
        }

        /// <summary>
        /// Returns a direction drawn with RandNext(4) for which FreeWay from (x, y) is 0 and
        /// FreeWay from the neighbouring tile in that direction is not 4. There is no limit on
        /// attempts: the loop ends only when a draw passes both checks, and each draw uses up a
        /// RandNext value.
        /// </summary>
        public int GetFreeDir(int x, int y)
        {
            int result = 0;
            bool found = false;
            while (!found)
            {
                result = RandNext(4);
                if (FreeWay(x, y, result, false) == 0)
                {
                    if (FreeWay(x + dirx[result*2], y + diry[result*2], result, false) != 4)
                        found = true;
                }
            }
            return result;
        }
    }
}
